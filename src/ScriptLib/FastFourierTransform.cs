/*
 * Radix-2 iterative FFT for real input of length 2^bits. PrepareTables builds a bit-reversal index
 * table; Calculate reorders the input through it, runs butterfly stages in place, then folds the
 * magnitudes into length/4 values. The work arrays and the result array belong to the instance and
 * are reused, so overlapping calls share them, and each call overwrites the array returned by the
 * previous one unless new_buffer is set.
 */
using UnityEngine;

namespace ScriptLib
{
	public class FastFourierTransform
	{
		int half_length;
		int length;
		int[] reorder_table;
		float[] reordered_temp_r;
		float[] reordered_temp_i;

		float[] result;

		public FastFourierTransform(int bits = 9)
		{
			PrepareTables(bits);
		}

		public static uint BitReverse(uint i)
		{
			// Swaps neighbouring bits, then pairs, nibbles and bytes, and finally the two 16-bit
			// halves, which reverses all 32 bits.
			i = ((i >> 1) & 0x55555555) | ((i & 0x55555555) << 1);
			i = ((i >> 2) & 0x33333333) | ((i & 0x33333333) << 2);
			i = ((i >> 4) & 0x0F0F0F0F) | ((i & 0x0F0F0F0F) << 4);
			i = ((i >> 8) & 0x00FF00FF) | ((i & 0x00FF00FF) << 8);
			i = ( i >> 16             ) | ( i               << 16);
			return i;
		}
		public static uint BitReverse(uint i, int bitcount)
		{
			// Keeps only the low bitcount bits, reversed; for bitcount 3, 1 (001) becomes 4 (100).
			return BitReverse(i) >> (32 - bitcount);
		}

		public void PrepareTables(int bits = 9)
		{
			// bits 9 gives length 512; result is cleared so that the next Calculate allocates an
			// array of the new size.
			length = 1 << bits;
			half_length = length >> 1;
			reordered_temp_r = new float[length];
			reordered_temp_i = new float[length];
			reorder_table = new int[length];
			result = null;
			for (uint i = 0, size = (uint)length; size-- != 0; i++)
			{
				reorder_table[i] = (int)BitReverse(i, bits);
			}
		}

		public float[] Calculate(float[] buffer, int start, bool new_buffer = false)
		{
			if (new_buffer || result == null)
			{
				result = new float[length / 4];
			}
			// When the window runs past the buffer end, the missing samples are read as 0.
			if (start + length > buffer.Length)
			{
				for (int i = 0; i < length; i++)
				{
					int pos = reorder_table[i] + start;
					reordered_temp_r[i] = (pos < buffer.Length ? buffer[pos] : 0);
					reordered_temp_i[i] = 0;
				}
			}
			else
			{
				for (int i = 0; i < length; i++)
				{
					reordered_temp_r[i] = buffer[reorder_table[i] + start];
					reordered_temp_i[i] = 0;
				}
			}

			float B = -1; // cos(-2 * pi * h), for length 1
			float C = 0; // sin(-2 * pi * h), for length 1
			int blen = 1;
			// Each stage merges blocks of blen into blocks of new_blen; (b, d) is the twiddle
			// factor for index i and is rotated by (B, C) after each i.
			while(blen < length)
			{
				int new_blen = blen << 1;
				float b = 1; // cos(-2 * pi * h * j / new_blen)
				float d = 0; // sin(-2 * pi * h * j / new_blen)

				for(int i = 0; i < blen; i++)
				{
					for (int a = i; a < length; a += new_blen)
					{
						int arg = a + blen;
						float r = b * reordered_temp_r[arg] - d * reordered_temp_i[arg];
						float l = b * reordered_temp_i[arg] + d * reordered_temp_r[arg];
						reordered_temp_r[arg] = reordered_temp_r[a] - r;
						reordered_temp_i[arg] = reordered_temp_i[a] - l;
						reordered_temp_r[a] += r;
						reordered_temp_i[a] += l;
					}

					// calculate (b,d) for next i
					float t = b * B - d * C;
					d = b * C + d * B;
					b = t;
				}
				// Half-angle formulas give the next stage's step; C must be computed before B is
				// overwritten because both use the old B, and the sine is taken as the positive
				// root.
				C = Mathf.Sqrt((1 - B) / 2);
				B = Mathf.Sqrt((1 + B) / 2);
				blen = new_blen;
			}
			// Each output i sums the magnitudes, divided by length, of four bins: i, i + length/2,
			// half_length − i − 1 and length − i − 1. For length 16, output 0 adds bins 0, 8, 7
			// and 15.
			float recip_length = 1.0f / length;
			// Extract Magnitude
			for(int i = 0, half_src = length >> 2, src = half_src; i != half_src; i++)
			{
				float real, im;
				real = reordered_temp_r[i] * recip_length;
				im = reordered_temp_i[i] * recip_length;
				result[i] = Mathf.Sqrt(real * real + im * im);
				real = reordered_temp_r[i + src * 2] * recip_length;
				im = reordered_temp_i[i + src * 2] * recip_length;
				result[i] += Mathf.Sqrt(real * real + im * im);
				real = reordered_temp_r[half_length - i - 1] * recip_length;
				im = reordered_temp_i[half_length - i - 1] * recip_length;
				result[i] += Mathf.Sqrt(real * real + im * im);
				real = reordered_temp_r[length - i - 1] * recip_length;
				im = reordered_temp_i[length - i - 1] * recip_length;
				result[i] += Mathf.Sqrt(real * real + im * im);
			}

			return result;
		}
	}
}
