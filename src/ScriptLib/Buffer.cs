using UnityEngine;
using System;

namespace ScriptLib
{
	/// <summary>
	/// Ring buffer of fixed capacity size. fill counts stored items, with the oldest at read_index
	/// and the next free slot at write_index.
	/// </summary>
	public class Buffer<T>
	{
		/// <summary>
		/// Setting size allocates a new array and resets, so all contents are dropped.
		/// </summary>
		public int size { get { return _size; } set { buffer = new T[value]; _size = value; Reset(); } }
		public int fill { get { return _fill; } private set { _fill = value; } }
		public int space { get { return _size - _fill; } private set { } }

		public int read_index { get { return _read_index; } private set { _read_index = value; } }
		public int write_index { get { return _write_index; } private set { _write_index = value; } }
		public T[] buffer { get { return _buffer; } private set { _buffer = value; } }

		int _size;
		int _fill;
		int _read_index;
		int _write_index;
		T[] _buffer;

		public Buffer ( int a_size = 16 )
		{
			size = a_size;
		}

		public void Reset ()
		{
			_read_index = _write_index = _fill = 0;
		}

		protected void Clear ( T v )
		{
			Reset();

			for ( int i = 0; i < size; i++ )
			{
				buffer[ i ] = v;
			}
		}
		//////////////////////////////////////
		/// CS: Buffers are round robins
		//////////////////////////////////////
		public T CycleRingBuffer ( T v )
		{
			// Never throws on full: it overwrites the oldest slot and returns what that slot held
			// (default until the first full lap).
			T ret = _buffer[ _write_index ];

			_buffer[ _write_index++ ] = v;

			if ( _write_index >= _size )
			{
				_write_index = 0;
			}

			if ( _fill < _size )
			{
				_fill += 1;
			}
			else
			{
				// Once the buffer is full, the oldest item is the one just past the write, so
				// read_index follows write_index.
				_read_index = _write_index;
			}

			return ret;
		}

		/// <remarks>Dequeue operation</remarks>
		public T Read ()
		{
			if ( _fill == 0 )
			{
				throw new IndexOutOfRangeException( "Buffer is empty" );
			}

			_fill -= 1;

			T ret = _buffer[ _read_index++ ];

			if ( _read_index >= _size )
			{
				_read_index = 0;
			}

			return ret;
		}

		/// <remarks>Enqueue operation</remarks>
		public void Write ( T v )
		{
			// Unlike CycleRingBuffer, this refuses to overwrite when full.
			if ( _fill == _size )
			{
				throw new IndexOutOfRangeException( "Buffer is full" );
			}

			_fill ++;

			_buffer[ _write_index++ ] = v;

			if ( _write_index >= _size )
			{
				_write_index = 0;
			}
		}

		//////////////////////////////////////
		/// CS: Buffers methodologies
		//////////////////////////////////////

		/// <remarks>Push operation</remarks>
		public void Write ( T[] v )
		{
			// If an item overflows, the items before it stay written when the exception is thrown.
			int i = 0;
			int len = v.Length;
			while ( len-- != 0 )
			{
				if ( _fill == _size )
				{
					throw new IndexOutOfRangeException( "Buffer is full" );
				}

				_fill ++;

				_buffer[ _write_index++ ] = v[ i ];

				if ( _write_index >= _size )
				{
					_write_index = 0;
				}

				i++;
			}
		}

		/// <remarks>Pull operation</remarks>
		public T PopTop ()
		{
			if ( _fill == 0 )
			{
				throw new IndexOutOfRangeException( "Buffer is empty" );
			}

			_fill--;

			// Takes the newest item, so PushTop and PopTop use the buffer as a stack.
			if ( _write_index <= 0 )
			{
				_write_index = size;
			}
			--_write_index;

			return _buffer[ _write_index ];
		}

		/// <remarks>Push operation</remarks>
		public void PushTop ( T v )
		{
			Write( v );
		}

		/// <remarks>Dequeue operation</remarks>
		public T PopBottom ()
		{
			return Read();
		}

		/// <remarks>Enqueue operation</remarks>
		public void PushBottom ( T v )
		{
			if ( _fill == _size )
			{
				throw new IndexOutOfRangeException( "Buffer is full" );
			}

			_fill ++;

			// Steps read_index back with wrap-around and stores there, so this item becomes the
			// next one Read returns.
			if ( _read_index <= 0 )
			{
				_read_index = size;
			}
			--_read_index;

			_buffer[ _read_index ] = v;
		}

		public T bottom
		{
			get
			{
				if ( _fill == 0 )
				{
					throw new IndexOutOfRangeException( "Buffer is empty" );
				}
				return _buffer[ _read_index ];
			}
			set
			{
				if ( _fill == 0 )
				{
					throw new IndexOutOfRangeException( "Buffer is empty" );
				}
				_buffer[ _read_index ] = value;
			}
		}

		public T top
		{
			get
			{
				if ( _fill == 0 )
				{
					throw new IndexOutOfRangeException( "Buffer is empty" );
				}
				// The newest item is just before write_index, wrapping to the last slot.
				return _buffer[ _write_index != 0 ? _write_index - 1 : _size - 1 ];
			}
			set
			{
				if ( _fill == 0 )
				{
					throw new IndexOutOfRangeException( "Buffer is empty" );
				}
				_buffer[ _write_index != 0 ? _write_index - 1 : _size - 1 ] = value;
			}
		}
		/// <remarks>Peek from the start of the buffer, 0 being the forward_index of the read() operation at any given time. Will return default() if out of bounds.</remarks>
		public T PeekValue ( int forward_index = 0 )
		{
			if ( forward_index < 0 || fill <= forward_index )
			{
				return default( T );
			}

			// A single wrap is enough because forward_index is below fill.
			int at = read_index + forward_index;
			if ( at >= size )
			{
				at -= size;
			}

			return buffer[ at ];
		}

		/// <remarks>Will advance the read index</remarks>
		public void Advance ( int count = 1 )
		{
			// Throws when fewer than count items are stored, leaving the buffer unchanged.
			if ( _fill < count )
			{
				throw new IndexOutOfRangeException( "Buffer is empty" );
			}

			_fill -= count;
			int index = this._read_index + count;
			if ( index >= size )
			{
				index -= size;
			}
			this._read_index = index ;
		}

		/// <remarks>Read from start of buffer, and advance the read_index queue up count forwards.</remarks>
		public T[] Read ( int count )
		{
			T[] ret = PeekValues( count, 0 );
			Advance(count);
			return ret;
		}

		/// <remarks>Peek from the start of the buffer, 0 being the forward_index of the read() operation at any given time.</remarks>
		public T[] PeekValues ( int count, int forward_index = 0 )
		{
			// A negative forward_index shortens count by that amount and reads from 0. The result is
			// clamped to the stored items and copied in two runs: up to the array end, then from slot 0.
			if ( forward_index < 0 )
			{
				count += forward_index;
				forward_index = 0;
			}

			if ( fill <= forward_index )
			{
				return new T[ 0 ];
			}

			count = Mathf.Min( count, fill - forward_index );

			if ( count <= 0 )
			{
				return new T[ 0 ];
			}

			T[] ret = new T[ count ];

			int at_ret = 0;
			int at = read_index + forward_index;
			if ( at >= size )
			{
				at -= size;
			}

			while ( at < size && count-- > 0 )
			{
				ret[ at_ret++ ] = buffer[ at ];
				at++;
			}

			at = 0;

			while ( count-- > 0 )
			{
				ret[ at_ret++ ] = buffer[ at ];
				at++;
			}

			return ret;
		}

		/// <remarks>Peek from the end of the buffer, 0 being the most recent value written using write(). Will return default() if out of bounds.</remarks>
		public T PeekLastValue ( int back_index = 0 )
		{
			if ( back_index < 0 || fill <= back_index )
			{
				return default( T );
			}

			// The newest item sits at write_index-1. For example, size 8, write_index 1 and
			// back_index 2 give slot 6.
			int at = write_index - back_index - 1;
			if ( at < 0 )
			{
				at += size;
			}

			return buffer[ at ];
		}


		/// <remarks>Peek from the end of the buffer, 0 being the most recent value written using write(). Negative values of back_index considered count offseted.</remarks>
		public T[] PeekLastValues ( int count, int back_index = 0 )
		{
			// Returns the count items ending back_index before the newest, oldest first.
			if ( back_index < 0 )
			{
				count += back_index;
				back_index = 0;
			}

			if ( fill <= back_index )
			{
				return new T[ 0 ];
			}

			count = Mathf.Min( count, fill - back_index );

			if ( count <= 0 )
			{
				return new T[ 0 ];
			}

			T[] ret = new T[ count ];

			int at_ret = 0;
			int at = write_index - back_index - count;
			if ( at < 0 )
			{
				at += size;
			}

			while ( at < size && count-- > 0 )
			{
				ret[ at_ret++ ] = buffer[ at ];
				at++;
			}

			at = 0;

			while ( count-- > 0 )
			{
				ret[ at_ret++ ] = buffer[ at ];
				at++;
			}

			return ret;
		}
	}
}
