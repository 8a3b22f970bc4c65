/*
 * Hands out rectangles from a width by height grid stored as one bit per cell, where a set bit
 * marks a free cell. Each row takes pitch 32-bit words, and bit k of word j in a row is column
 * 32·j + k. Allocate scans for the first free bit whose rectangle passes TestFree, then clears
 * that rectangle with MarkAllocated; MarkFree sets the bits again to return space. The three range
 * routines clamp the rectangle to the grid and build edge masks for its first and last words.
 */
namespace ScriptLib
{
	public class BitmapAllocator
	{
		public int width { get; protected set; }
		public int height { get; protected set; }

		public uint[] bitmap { get; protected set; }
		public uint pitch { get; protected set; }

		////////////////
		/// Allocation /
		////////////////

		// using rectancles instead of points as return may simplify the API of the caller
		public struct Allocation
		{
			public int x;
			public int y;
			public int w;
			public int h;

			public Allocation ( int _x, int _y, int _w, int _h )
			{
				x = _x;
				y = _y;
				w = _w;
				h = _h;
			}

			/// <summary>
			/// A zero-size Allocation converts to false, which is how Allocate reports failure.
			/// </summary>
			public static implicit operator bool ( Allocation a )
			{
				return a.w * a.h != 0;
			}

			/// <summary>
			/// Intersects the rectangle with the grid: x = −3, w = 10 becomes x = 0, w = 7, and a
			/// rectangle fully outside ends with zero width or height.
			/// </summary>
			public void Clamp ( int width, int height )
			{
				if ( x < 0 )
				{
					w += x;
					x = 0;
				}

				if ( y < 0 )
				{
					h += y;
					y = 0;
				}

				if ( w > width - x )
				{
					w = width - x;
				}

				if ( w < 0 )
				{
					w = 0;
				}

				if ( h > height - y )
				{
					h = height - y;
				}

				if ( h < 0 )
				{
					h = 0;
				}
			}
		}
		///////////////////
		/// Core Routines /
		///////////////////
		public BitmapAllocator ( int _width, int _height )
		{
			SetSize( _width, _height );
		}

		public void SetSize ( int _width, int _height )
		{
			// Words per row, rounded up: width 100 gives (100 + 31) >> 5 = 4.
			pitch = ( (uint) _width + 31 ) >> 5;

			bitmap = new uint[ pitch * _height ];

			width = _width;
			height = _height;

			int i = 0;
			int len = bitmap.Length;
			while ( len-- != 0 )
			{
				bitmap[ i ] = 0;
				i++;
			}

			// Starts with every cell free.
			MarkFree( new Allocation( 0, 0, width, height ) );
		}

		public Allocation Allocate ( int _width, int _height )
		{
			Allocation a = new Allocation();
			a.x = 0;
			a.y = 0;

			// A request larger than the grid fails at once with a zero-size result.
			if ( ( _height > height ) || ( _width > width ) )
			{
				a.w = 0;
				a.h = 0;
				return a;
			}

			a.w = _width;
			a.h = _height;

			// Words to scan per row, enough to reach the last column where the rectangle could
			// still start; candidates past that column are rejected by TestFree through clamping.
			uint scan_length = (uint) ( ( width - _width ) >> 5 ) + 1;
			uint scan_pitch = 0;
			// Only rows 0 through height − _height can be the top edge.
			uint scan_height = (uint) ( height - _height + 1 );
			while ( scan_height-- != 0 )
			{
				uint scan_index = scan_pitch * pitch;
				uint scan_x = 0;
				uint len = scan_length;
				while ( len-- != 0 )
				{
					uint scanData = bitmap[ scan_index ];
					if ( scanData != 0 )
					{
						uint bit_at = 0;
						// Tries set bits from the least significant up, so candidates go left to
						// right within the word.
						while ( scanData != 0 )
						{
							if ( ( scanData & 1 ) != 0 )
							{
								a.x = (int) scan_x * 32 + (int) bit_at;
								a.y = (int) scan_pitch;

								if ( TestFree( a ) )
								{
									MarkAllocated( a );
									return a;
								}
							}

							scanData >>= 1;
							bit_at++;
						}
					}

					scan_x++;
					scan_index++;
				}

				scan_pitch++;
			}

			// No position fit, so the zero-size failure value is returned.
			a.w = 0;
			a.h = 0;
			a.x = 0;
			a.y = 0;

			return a;
		}

		public bool TestFree ( Allocation _a )
		{
			Allocation a = _a;
			a.Clamp( width, height );

			// A rectangle that clamping shrinks lies partly outside the grid and is never free.
			if ( a.w != _a.w || a.h != _a.h )
			{
				return false;
			}

			if ( a.w * a.h == 0 )
			{
				return true;
			}

			// left keeps bits from column x & 31 upward in the first word, and right keeps bits
			// below the end column in the last word. For example, x = 5, w = 10 gives left bits
			// 5..31 and right bits 0..14, both in word 0.
			uint left = uint.MaxValue << ( a.x & 31 );
			uint right = ~( uint.MaxValue << ( ( a.x + a.w ) & 31 ) );

			uint parsing_head = (uint) ( a.x >> 5 );
			uint parsing_tail = (uint) ( ( a.x + a.w ) >> 5 );

			// When the end falls on a word boundary, the shift count (x + w) & 31 is 0, the shift
			// leaves all bits set, and right becomes 0. The tail then steps back one word and
			// covers all of it.
			if ( right == 0 )
			{
				--parsing_tail;
				right = uint.MaxValue;
			}

			// Both edges lie in one word, so the combined mask is tested on each row.
			if ( parsing_head == parsing_tail )
			{
				parsing_head += pitch * (uint) a.y;
				left &= right;

				int height = a.h;
				while ( height-- != 0 )
				{
					if ( ( bitmap[ parsing_head ] & left ) != left )
					{
						return false;
					}
					parsing_head += pitch;
				}
			}
			else
			{
				uint width = parsing_tail - parsing_head;

				parsing_head += pitch * (uint) a.y;

				// Checks the first word under left, then width − 1 full middle words, then the
				// last word under right; with width 1 the middle loop runs zero times.
				if ( width != 0 )
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						uint at = parsing_head;
						if ( ( bitmap[ at++ ] & left ) != left )
						{
							return false;
						}

						uint m_width = width;
						while ( ( m_width -= 1 ) != 0 )
						{
							if ( bitmap[ at++ ] != uint.MaxValue )
							{
								return false;
							}
						}

						if ( ( bitmap[ at ] & right ) != right )
						{
							return false;
						}

						parsing_head += pitch;
					}
				}
				else
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						if ( ( bitmap[ parsing_head ] & left ) != left )
						{
							return false;
						}

						if ( ( bitmap[ parsing_head + 1 ] & right ) != right )
						{
							return false;
						}

						parsing_head += pitch;
					}
				}
			}
			return true; // region free
		}
		public void MarkFree ( Allocation a )
		{
			a.Clamp( width, height );

			if ( a.w * a.h == 0 )
			{
				return;
			}

			// Same masks as in TestFree, ORed in to mark the cells free.
			uint left = uint.MaxValue << ( a.x & 31 );
			uint right = ~( uint.MaxValue << ( ( a.x + a.w ) & 31 ) );

			uint parsing_head = (uint) ( a.x >> 5 );
			uint parsing_tail = (uint) ( ( a.x + a.w ) >> 5 );

			if ( right == 0 )
			{
				--parsing_tail;
				right = uint.MaxValue;
			}

			if ( parsing_head == parsing_tail )
			{
				parsing_head += (uint) ( pitch * a.y );
				left &= right;

				int height = a.h;
				while ( height-- != 0 )
				{
					bitmap[ parsing_head ] |= left;
					parsing_head += pitch;
				}
			}
			else
			{
				uint width = parsing_tail - parsing_head;

				parsing_head += pitch * (uint) a.y;

				if ( width != 0 )
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						uint at = parsing_head;
						bitmap[ at++ ] |= left;

						uint m_width = width;
						while ( ( m_width -= 1 ) != 0 )
						{
							bitmap[ at++ ] |= uint.MaxValue;
						}

						bitmap[ at ] |= right;

						parsing_head += pitch;
					}
				}
				else
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						bitmap[ parsing_head ] |= left;
						bitmap[ parsing_head + 1 ] |= right;

						parsing_head += pitch;
					}
				}
			}
		}
		public void MarkAllocated ( Allocation a )
		{
			a.Clamp( width, height );

			if ( a.w * a.h == 0 )
			{
				return;
			}

			// Inverted masks: left keeps the bits below x & 31 and right keeps the bits from the
			// end column up, so ANDing clears only the rectangle's cells.
			uint left = ~( uint.MaxValue << ( a.x & 31 ) );
			uint right = uint.MaxValue << ( ( a.x + a.w ) & 31 );

			uint parsing_head = (uint) ( a.x >> 5 );
			uint parsing_tail = (uint) ( ( a.x + a.w ) >> 5 );

			// An end on a word boundary makes right all ones; stepping the tail back and zeroing
			// right clears that whole word instead.
			if ( right == uint.MaxValue )
			{
				--parsing_tail;
				right = 0;
			}

			if ( parsing_head == parsing_tail )
			{
				parsing_head += pitch * (uint) a.y;
				// Within one word, the bits kept are the union of both sides.
				left |= right;

				int height = a.h;
				while ( height-- != 0 )
				{
					bitmap[ parsing_head ] &= left;
					parsing_head += pitch;
				}
			}
			else
			{
				uint width = parsing_tail - parsing_head;

				parsing_head += pitch * (uint) a.y;

				if ( width != 0 )
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						uint at = parsing_head;
						bitmap[ at++ ] &= left;

						uint m_width = width;
						while ( ( m_width -= 1 ) != 0 )
						{
							// Middle words lie fully inside the rectangle and are cleared
							// outright.
							bitmap[ at++ ] = 0;
						}

						bitmap[ at ] &= right;

						parsing_head += pitch;
					}
				}
				else
				{
					int height = a.h;
					while ( height-- != 0 )
					{
						bitmap[ parsing_head ] &= left;
						bitmap[ parsing_head + 1 ] &= right;

						parsing_head += pitch;
					}
				}
			}
		}
	}
}
