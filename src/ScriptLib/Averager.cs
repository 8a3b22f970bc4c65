/*
 * Keeps a sliding window of float samples in the ring buffer it extends and tracks their average,
 * minimum and maximum. NewValue updates a running total incrementally and only ever widens min and
 * max. Each time the write index wraps to 0, once per full pass, Recalculate rebuilds all three
 * exactly from the stored values.
 */
using UnityEngine;


namespace ScriptLib
{
	public class Averager : Buffer<float>
	{
		public float average { get; private set; }
		public float min { get; private set; }
		public float max { get; private set; }

		/// <summary>
		/// Running sum of the window; each new value adds itself and subtracts the slot it
		/// overwrites, which holds 0 until the buffer first fills.
		/// </summary>
		double total;

		public Averager ( int size = 16 ) : base( size )
		{
			average = 0;
			max = 0;
			min = 0;
		}

		public void Recalculate ()
		{
			max = float.MinValue;
			min = float.MaxValue;

			double total = 0;

			for ( int i = 0; i < fill; i++ )
			{
				float this_value = buffer[ i ];
				max = Mathf.Max( max, this_value );
				min = Mathf.Min( min, this_value );
				total += this_value;
			}

			this.total = (float) total;

			if ( fill != 0 )
			{
				average = (float) ( this.total / fill );
			}
			else
			{
				average = 0;
				min = 0;
				max = 0;
			}
		}

		public void NewValue ( float v )
		{
			total += v - CycleRingBuffer( v );
			max = Mathf.Max( max, v );
			min = Mathf.Min( min, v );

			if ( write_index == 0 )
			{
				Recalculate();
			}
			else
			{
				average = fill != 0 ? (float) ( total / fill ) : 0;
			}
		}

		/// <summary>
		/// Averages count values ending back_index places before the newest; with size 16, a full
		/// buffer, write_index 3 and count 5, reading starts at slot 14 and wraps to slots 0
		/// through 2.
		/// </summary>
		public float GetAverage ( int count, int back_index = 0 )
		{
			if ( back_index < 0 )
			{
				count += back_index;
				back_index = 0;
			}

			if ( fill <= back_index )
			{
				return 0;
			}

			count = Mathf.Min( count, fill - back_index );

			if ( count <= 0 )
			{
				return 0;
			}

			double return_value = 0;
			int average_count = count;

			int i = write_index - back_index - count;

			if ( i < 0 )
			{
				i += fill;
			}

			while ( i < fill && count-- > 0 )
			{
				return_value += buffer[ i ];
				i++;
			}

			i = 0;

			while ( i < fill && count-- > 0 )
			{
				return_value += buffer[ i ];
				i++;
			}

			return (float) ( return_value / average_count );
		}

		public float GetAverage ()
		{
			return average;
		}

		public void Reset ()
		{
			Clear( 0 );
			total = 0;
			average = 0;
			max = 0;
			min = 0;
		}

		public void Clear ()
		{
			Reset();
		}
	}
}
