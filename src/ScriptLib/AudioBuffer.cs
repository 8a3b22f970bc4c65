/*
 * Holds interleaved float PCM audio, where sample_count counts frames and the samples array holds
 * sample_count × channel_count values, together with the channel count and sample rate. Audio
 * enters through the WAV byte parser, a Unity AudioClip or the allocation methods, and leaves as
 * WAV bytes, a new AudioClip or the raw array. The editing methods (insert, delete, mix, mute,
 * amplify, normalize, resample, down-mix) keep that length relation by building new arrays and
 * then updating sample_count. Time conversions all use the stored frequency. A buffer must be
 * allocated before the methods that index samples directly are called.
 */
using UnityEngine;
using System;
using System.IO;

namespace ScriptLib
{
	public class AudioBuffer
	{
		/// <summary>
		/// Number of interleaved values per frame; zero together with a null samples array means
		/// the buffer holds no audio.
		/// </summary>
		private int channel_count = 0;
		/// <summary>
		/// Count of frames, not of floats; the floats in samples number this times channel_count.
		/// </summary>
		private int sample_count = 0;
		private int frequency = 0;

		private float[] samples = null;
		/// <summary>
		/// Scratch array reused by the wrapping FillFromAudioClip overload; it is reallocated only
		/// when the needed length changes, and Clear leaves it alone.
		/// </summary>
		private float[] wraparoundbugfix = null;

		public AudioBuffer(int sample_count = 0, int frequency = 48000, int channels = 1)
		{
			// channel_count is set after Clear so that AllocateSamples with zero frames keeps the
			// requested channel count; an empty buffer built this way still accepts InsertSamples,
			// which CreateBufferFromTimeSegment relies on.
			this.Clear();
			this.channel_count = channels;
			this.AllocateSamples(sample_count, frequency, channels);
		}

		/// <summary>
		/// MSB writes big-endian and LSB writes little-endian; for example, WriteLSB32 of
		/// 0x01020304 stores the bytes 04 03 02 01 from index upward.
		/// </summary>
		public static void WriteMSB32( byte[] buffer, int index, int value )
		{
			buffer[index++] = (byte)( value >> 24 );
			buffer[index++] = (byte)( value >> 16 );
			buffer[index++] = (byte)( value >> 8 );
			buffer[index] = (byte)( value );
		}
		public static void WriteMSB16( byte[] buffer, int index, int value )
		{
			buffer[index++] = (byte)( value >> 8 );
			buffer[index] = (byte)( value );
		}
		public static void WriteLSB32( byte[] buffer, int index, int value )
		{
			buffer[index++] = (byte)( value );
			buffer[index++] = (byte)( value >> 8 );
			buffer[index++] = (byte)( value >> 16 );
			buffer[index] = (byte)( value >> 24 );
		}
		public static void WriteLSB16( byte[] buffer, int index, int value )
		{
			buffer[index++] = (byte)( value );
			buffer[index] = (byte)( value >> 8 );
		}
		/// <summary>
		/// Bytes are promoted to int before shifting, so a top byte of 0x80 or more makes the
		/// 32-bit result negative.
		/// </summary>
		public static int ReadMSB32( byte[] buffer, int index )
		{
			int val = buffer[index++] << 24;
			val += buffer[index++] << 16;
			val += buffer[index++] << 8;
			val += buffer[index];
			return val;
		}
		public static int ReadMSB16( byte[] buffer, int index )
		{
			int val = buffer[index++] << 8;
			val += buffer[index];
			return val;
		}
		public static int ReadLSB32( byte[] buffer, int index )
		{
			int val = buffer[index++];
			val += buffer[index++] << 8;
			val += buffer[index++] << 16;
			val += buffer[index] << 24;
			return val;
		}
		/// <summary>
		/// Returns 0..65535 with no sign; the 16-bit sample decoder turns values above 0x7fff into
		/// negatives itself.
		/// </summary>
		public static int ReadLSB16( byte[] buffer, int index )
		{
			int val = buffer[index++];
			val += buffer[index] << 8;
			return val;
		}


		/// <summary>
		/// Any bits value other than 8 or 16 makes CreateWaveFileInRam return null, and the Write
		/// call then throws; the file is closed either way.
		/// </summary>
		public void WriteWaveFile( string filename, int bits = 16 )
		{
			// The whole file is built in memory before the output file is created.
			byte[] buf = CreateWaveFileInRam( bits );
			FileStream f = File.Create(filename);
			if (f != null)
			{
				try
				{
					f.Write(buf, 0, buf.Length);
				}
				finally
				{
					f.Close();
				}
			}
		}

		public bool ReadWaveFile( string filename )
		{
			// Loads the entire file into memory and hands it to the byte overload, so true again
			// means the data was rejected.
			FileStream f = File.OpenRead(filename);
			if (f != null)
			{
				byte[] buf = new byte[f.Length];
				f.Read(buf, 0, buf.Length);
				f.Close();

				return ReadWaveFile(buf);
			}
			return true;
		}

		/// <summary>
		/// Parses RIFF/WAVE PCM at 8 or 16 bits with 1 or 2 channels. Returns true on any rejection
		/// and false once samples are loaded. Limits come from the declared RIFF size, cut to
		/// buffer.Length, so a header that claims more than the buffer holds is rejected.
		/// </summary>
		public bool ReadWaveFile( byte[] buffer )
		{
			// Chunk identifiers are compared as big-endian ints read with ReadMSB32, while every
			// size and format field is read little-endian.
			const int WAV_RIFF = 0x52494646;
			const int WAV_SIG = 0x57415645;
			const int WAV_FMT = 0x666d7420;
			const int WAV_DATA = 0x64617461;
			const int WAV_PCM = 1;
			// Minimum fmt body length: it must reach the bits-per-sample field at body offset 14.
			const int WAV_FMT_LEN = 16;

			int index = 0;
			// Buffers of eight bytes or fewer are rejected before any read.
			if (index + 8 >= buffer.Length || (ReadMSB32(buffer, index)) != WAV_RIFF)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}
			// The declared RIFF size excludes its own 8-byte header, so 8 is added back; for
			// example, a declared 1000 with a 600-byte buffer gives a limit of 600.
			int filesize = (ReadLSB32(buffer, index + 4)) + 8;
			if (filesize > buffer.Length)
			{
				filesize = buffer.Length;
			}
			index += 8;

			if ((index + 4 >= filesize) || (ReadMSB32(buffer, index) != WAV_SIG))
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}
			index += 4;

			// Each chunk is an 8-byte header (identifier, then body length) followed by its body;
			// chunks before fmt are skipped whole, and a negative length is rejected so the index
			// never moves backwards.
			while (index + 8 < filesize)
			{
				int sig = ReadMSB32(buffer, index);
				if (sig == WAV_FMT)
				{
					break;
				}
				int skipSize = ReadLSB32(buffer, index + 4);
				if (skipSize < 0)
				{
					return true;
				}
				index += 8 + skipSize;
			}

			// This also catches the case where the walk ended without finding fmt, since the index
			// is then at least filesize minus 8.
			if (index + 8 + WAV_FMT_LEN >= filesize)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}
			int chunkSize = ReadLSB32(buffer, index + 4);
			if (chunkSize < WAV_FMT_LEN)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}

			if ((ReadLSB16(buffer, index + 8)) != WAV_PCM)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}

			// Channel count sits at body offset 2 and sample rate at body offset 4; byte rate and
			// block align are not read.
			int newchannels = ReadLSB16(buffer, index + 10);
			int newfreq = ReadLSB32(buffer, index + 12);

			int bits = ReadLSB16(buffer, index + 22);
			// Skipping by the declared chunkSize, not by 16, steps over any extended fmt fields.
			index += 8 + chunkSize;

			switch (bits)
			{
			case 8:
			case 16:
				break;
			default:
				return true;
			}

			if (newchannels == 0 || newchannels > 2)
			{
				return true;
			}

			// Second walk, starting right after fmt, looks for the data chunk with the same skip
			// rules.
			while (index + 8 < filesize)
			{
				int sig = ReadMSB32(buffer, index);
				if (sig == WAV_DATA)
				{
					break;
				}
				int skipSize = ReadLSB32(buffer, index + 4);
				if (skipSize < 0)
				{
					return true;
				}
				index += 8 + skipSize;
			}

			if (index + 8 >= filesize)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}

			int datasize = ReadLSB32(buffer, index + 4);
			// Both the data header and the declared payload must lie inside the limit.
			if (datasize < 0 || index + 8 + datasize > filesize)
			{
				Debug.LogError("WAV header error at index " + index);
				return true;
			}
			index += 8;

			// Frames equal bytes divided by channels and bytes per sample; for example, 88200
			// bytes of 16-bit stereo gives 88200 / 2 / 2 = 22050 frames, and a trailing partial
			// frame is dropped. If this comes to zero frames, AllocateSamples leaves an empty
			// buffer and the loops below do nothing.
			this.AllocateSamples(datasize / newchannels / (bits / 8), newfreq, newchannels);

			if (bits == 8)
			{
				// The data holds sample_count frames of channel_count interleaved values.
				for (int c = 0; c < this.sample_count * this.channel_count; c++)
				{
					// 8-bit data is unsigned: 0 maps to −1, 255 to +1, and 128 to about 0.0039.
					samples[c] = (buffer[index++] * (2.0f / 0xff) - 1.0f);
				}
			}
			else if (bits == 16)
			{
				for (int c = 0; c < this.sample_count * this.channel_count; c++)
				{
					// Raw values above 0x7fff are shifted down by 0x10000 to make them signed;
					// −32768 then maps to about −1.00002 and 32767 to about 0.99998.
					int temp = ReadLSB16(buffer, index);
					if (temp > 0x7fff)
					{
						temp -= 0x10000;
					}
					samples[c] = temp * ( 2.0f / 0xffff );
					index += 2;
				}
			}

			// false signals success, the opposite of every rejection path above.
			return false;
		}
		public byte[] CreateWaveFileInRam(int bits = 16)
		{
			int byteSize;
			switch (bits)
			{
			case 8:
			case 16:
				// A 44-byte header plus the data; for example, 1000 stereo frames at 16 bits give
				// 1000 × 2 × 2 + 44 = 4044 bytes.
				byteSize = this.sample_count * this.channel_count * (bits / 8) + 44;
				break;
			default:
				return null;
			}

			byte[] buffer = new byte[byteSize];
			WriteMSB32(buffer, 0, 0x52494646);
			// The RIFF size field excludes the first 8 bytes, so 4044 is written as 4036.
			WriteLSB32(buffer, 4, byteSize - 8);
			WriteMSB32(buffer, 8, 0x57415645);
			WriteMSB32(buffer, 12, 0x666d7420);
			WriteLSB32(buffer, 16, 16);
			WriteLSB16(buffer, 20, 1);
			WriteLSB16(buffer, 22, this.channel_count);
			WriteLSB32(buffer, 24, this.frequency);
			// Byte rate is frequency × channels × bytes per sample, and the following field is
			// bytes per frame.
			WriteLSB32(buffer, 28, this.frequency * this.channel_count * (bits / 8));
			WriteLSB16(buffer, 32, this.channel_count * (bits / 8));
			WriteLSB16(buffer, 34, bits);
			WriteMSB32(buffer, 36, 0x64617461);
			WriteLSB32(buffer, 40, this.sample_count * this.channel_count * (bits / 8));

			if (bits == 8)
			{
				int index = 0;
				int remaining = this.sample_count * this.channel_count;
				while (remaining-- != 0)
				{
					// Maps −1..1 to 0..255 and saturates outside that range; 0.0 becomes 127
					// because 127.5 is truncated.
					buffer[44 + index] = (byte)( Mathf.Clamp01( this.samples[index] * 0.5f + 0.5f ) * 255.0f );
					index++;
				}
			}
			else if (bits == 16)
			{
				int index = 0;
				int remaining = this.sample_count * this.channel_count;
				while (remaining-- != 0)
				{
					// Scales by 32767, so ±1.0 becomes ±32767; out-of-range floats are clamped,
					// and WriteLSB16 keeps the low 16 bits of the two's-complement value.
					WriteLSB16(buffer, 44 + index * 2, (int)Mathf.Clamp(this.samples[index] * (32768-1), -32768, 32767));
					index++;
				}
			}
			else
			{
				// Not reachable, because the switch above already returned for every bits value
				// other than 8 and 16.
				throw new Exception(); // Wrong values in function should never happen.
			}
			return buffer;
		}

		public int GetChannelCount()  { return this.channel_count; }
		public int GetSampleCount()   { return this.sample_count; }
		/// <summary>
		/// Duration in seconds, computed as a double division, so a zero frequency gives NaN or
		/// infinity instead of throwing.
		/// </summary>
		public double GetLength()     { return (double)this.sample_count / this.frequency; }
		public int GetFrequency()     { return this.frequency; }

		public void Clear()
		{
			this.channel_count = 0;
			this.sample_count = 0;
			this.frequency = 0;
			this.samples = null;
		}

		/// <summary>
		/// Works on the frame range [sample_start, sample_end), with the end clamped to
		/// sample_count; both bounds are then scaled to float indices, so stereo frames 10..20 zero
		/// floats 20..39.
		/// </summary>
		public void Mute(int sample_start, int sample_end)
		{
			if (sample_end > this.sample_count)
			{
				sample_end = this.sample_count;
			}
			sample_start *= this.channel_count;
			sample_end *= this.channel_count;

			for (int s = sample_start; s < sample_end; )
			{
				samples[s++] = 0.0f;
			}
		}

		/// <summary>
		/// Uses the same range rules as Mute and scales every channel of each frame by one constant
		/// gain.
		/// </summary>
		public void Amplify(int sample_start, int sample_end, float value)
		{
			if (sample_end > this.sample_count)
			{
				sample_end = this.sample_count;
			}
			sample_start *= this.channel_count;
			sample_end *= this.channel_count;

			for (int s = sample_start; s < sample_end; )
			{
				samples[s++] *= value;
			}
		}

		/// <summary>
		/// Applies one gain per frame taken from values starting at values_start, with the same
		/// gain for every channel of that frame. The range is shortened to the gains available; for
		/// example, frames 100..200 with 50 values and values_start 10 end at frame 140.
		/// </summary>
		public void Amplify(int sample_start, int sample_end, float[] values, int values_start = 0)
		{
			if (sample_end > this.sample_count)
			{
				sample_end = this.sample_count;
			}

			if (sample_end - sample_start > values.Length - values_start)
			{
				sample_end = sample_start + values.Length - values_start;
			}

			if (this.channel_count == 1)
			{
				Debug.Log("s=" + sample_start + " e=" + sample_end + " vs=" + values_start + " vl=" + (values.Length) );
				int v = values_start;
				for (int s = sample_start; s < sample_end; )
				{
					samples[s++] *= values[v++];
				}
			}
			else if (this.channel_count == 2)
			{
				// Frame bounds become float bounds; each gain is read once and applied to both
				// interleaved channels.
				sample_start *= 2;
				sample_end *= 2;
				int v = values_start;
				for (int s = sample_start; s < sample_end; )
				{
					samples[s++] *= values[v];
					samples[s++] *= values[v++];
				}
			}
			else
			{
				sample_start *= this.channel_count;
				sample_end *= this.channel_count;
				int v = values_start;
				for (int s = sample_start; s < sample_end; )
				{
					int c = this.channel_count;
					while (c-- != 0)
					{
						samples[s++] *= values[v];
					}
					v++;
				}
			}
		}

		/// <summary>
		/// Reallocates only when the frame count or the channel count changes, so a same-sized
		/// request keeps the old array and its old contents without zeroing them. Zero frames or
		/// zero channels empty the buffer, and the frequency is updated in every case.
		/// </summary>
		public void AllocateSamples(int new_sample_count, int new_frequency = 48000, int channels = 1)
		{
			if (this.sample_count != new_sample_count || channels != this.channel_count)
			{
				if (new_sample_count != 0 && channels != 0)
				{
					this.samples = new float[new_sample_count * channels];
					this.channel_count = channels;
					this.sample_count = new_sample_count;
				}
				else
				{
					this.samples = null;
					this.channel_count = 0;
					this.sample_count = 0;
				}
			}
			this.frequency = new_frequency;
		}

		/// <summary>
		/// Frame count is the floor of time × frequency; for example, 0.5 s at 48000 Hz gives 24000
		/// frames.
		/// </summary>
		public void AllocateTime(double time, int new_frequency = 48000, int channels = 1)
		{
			AllocateSamples(CalculateSampleIndex(time,new_frequency), new_frequency, channels);
		}

		/// <summary>
		/// AudioClip.samples is a per-channel frame count, and GetData fills the interleaved array
		/// from the clip's first frame.
		/// </summary>
		public void FillFromAudioClip(AudioClip ac)
		{
			this.AllocateSamples(ac.samples, ac.frequency, ac.channels);
			ac.GetData(this.samples, 0);
		}

		/// <summary>
		/// Copies sample_count frames starting at frame start; when the window runs past the clip
		/// end, the clip's tail is placed first and its head follows. For example, a 100-frame mono
		/// clip with start 90 and count 20 gives frames 90..99 and then 0..9.
		/// </summary>
		public void FillFromAudioClip(AudioClip ac, int start, int sample_count)
		{
			this.AllocateSamples(sample_count, ac.frequency, ac.channels);
			if (sample_count + start > ac.samples)
			{
				if (this.wraparoundbugfix == null || this.wraparoundbugfix.Length != sample_count*ac.channels)
				{
					this.wraparoundbugfix = new float[sample_count*ac.channels];
				}
				int count1 = ac.samples - start;
				// The first call reads the clip head into samples; the second reads the clip's
				// last sample_count frames into the scratch array, and the tail needed is the last
				// count1 frames of that array.
				ac.GetData(this.samples, 0);
				ac.GetData(this.wraparoundbugfix, ac.samples - sample_count);
				
				// The moves run over interleaved values, so frame counts are scaled by the channels.
				int index = sample_count*ac.channels - 1;
				// The head frames are shifted up by count1 frames, copying from the top down so
				// that no value is overwritten before it is read; in the example, floats 0..9 move
				// to 10..19.
				int seek = (sample_count - count1)*ac.channels;
				while (seek-- != 0)
				{
					this.samples[index--] = this.samples[seek];
				}
				// After the shift, index is restored to the count of freed slots, which are filled
				// from the end of the scratch array (frames 99 down to 90 in the example).
				seek = sample_count*ac.channels - 1;
				index++;
				while (index-- != 0)
				{
					this.samples[index] = this.wraparoundbugfix[seek--];
				}
			}
			else
			{
				ac.GetData(this.samples, start);
			}
		}
		public AudioClip CreateAudioClip(string name)
		{
			// Builds a non-streamed clip with the buffer's frames, channels and rate, then copies
			// samples into it.
			AudioClip ac = AudioClip.Create(name, this.sample_count, this.channel_count, this.frequency, false);
			ac.SetData(this.samples, 0);

			return ac;
		}

		public float GetSample( int index, int channel = 0 )
		{
			index = index * this.channel_count + channel;
			// Takes a frame index and a channel; any computed float index outside the array
			// returns 0 instead of throwing.
			return index >= 0 ? ( index < samples.Length ? samples[index] : 0) : 0;
		}

		public int CalculateSampleIndex(double time)
		{
			// Floors toward the earlier frame; for example, 0.0101 s at 48000 Hz is 484.8, which
			// gives 484.
			return (int)System.Math.Floor(time * this.frequency);
		}

		public double CalculateTime(int nsamples)
		{
			return (double)nsamples / this.frequency;
		}

		public static int CalculateSampleIndex(double time, int frequency)
		{
			return (int)System.Math.Floor(time * frequency);
		}
		public static double CalculateTime(int nsamples, int frequency)
		{
			return (double)nsamples / frequency;
		}

		public float[] GenerateAmplitudesFastMinSamples(int samplesOut)
		{
			// Picks frames per output so that each channel yields at least samplesOut values; for
			// example, 48050 frames and 100 outputs give 480 frames per output and 100 values. A
			// count of zero, or one larger than the frame count, falls back to 1.
			int samplesPer = samplesOut != 0 ? this.sample_count / samplesOut : 1;
			if (samplesPer <= 0)
			{
				samplesPer = 1;
			}
			return GenerateAmplitudesFast(samplesPer);
		}

		/// <summary>
		/// Maps 0..1 to 0..255 with saturation; the amp and offset overloads apply input × amp +
		/// offset first, so amp 0.5 with offset 0.5 fits −1..1.
		/// </summary>
		public static byte[] FloatsToBytes(float[] buffer)
		{
			byte[] ret = new byte[buffer.Length];
			for (int i = 0; i < buffer.Length; i++)
			{
				ret[i] = (byte)( Mathf.Clamp01( buffer[i] ) * 255.0f );
			}
			return ret;
		}

		public static byte[] FloatsToBytes(float[] buffer, float amp)
		{
			byte[] ret = new byte[buffer.Length];
			for (int i = 0; i < buffer.Length; i++)
			{
				ret[i] = (byte)( Mathf.Clamp01( buffer[i] * amp ) * 255.0f );
			}
			return ret;
		}

		public static byte[] FloatsToBytes(float[] buffer, float amp, float offset )
		{
			byte[] ret = new byte[buffer.Length];
			for (int i = 0; i < buffer.Length; i++)
			{
				ret[i] = (byte)( Mathf.Clamp01( buffer[i] * amp + offset ) * 255.0f );
			}
			return ret;
		}

		public static void FloatsToBytes(byte[] output, float[] input)
		{
			// The overloads that write into an existing array stop at the shorter of the two
			// arrays.
			int len = output.Length < input.Length ? output.Length : input.Length;
			for (int i = 0; i < len; i++)
			{
				output[i] = (byte)( Mathf.Clamp01( input[i] ) * 255.0f );
			}
		}

		public static void FloatsToBytes(byte[] output, float[] input, float amp)
		{
			int len = output.Length < input.Length ? output.Length : input.Length;
			for (int i = 0; i < len; i++)
			{
				output[i] = (byte)( Mathf.Clamp01( input[i] * amp ) * 255.0f );
			}
		}

		public static void FloatsToBytes(byte[] output, float[] input, float amp, float offset )
		{
			int len = output.Length < input.Length ? output.Length : input.Length;
			for (int i = 0; i < len; i++)
			{
				output[i] = (byte)( Mathf.Clamp01( input[i] * amp + offset ) * 255.0f );
			}
		}

		/// <summary>
		/// Each output is the maximum over the input window [i − samples_early, i + samples_late),
		/// clamped to the array; for example, early 2 and late 3 at i = 5 cover 3..7. The value at
		/// the window start is always included, even when the window is empty.
		/// </summary>
		public static float[] SpreadAmplitudes( float[] input_buffer, int samples_early, int samples_late )
		{
			float[] output_buffer = new float[input_buffer.Length];

			for (int i = 0; i < input_buffer.Length; i++)
			{
				int end = i + samples_late;
				int start = i - samples_early;
				if (start < 0)
				{
					start = 0;
				}
				if (end > input_buffer.Length)
				{
					end = input_buffer.Length;
				}
				float val = input_buffer[start];
				while (++start < end)
				{
					val = Mathf.Max( input_buffer[start], val );
				}
				output_buffer[i] = val;
			}
			return output_buffer;
		}

		public void DeleteSamples( int count, int position = 0 )
		{
			// A negative position trims the count; for example, position −3 with count 10 deletes
			// 7 frames from 0.
			if (position<0)
			{
				count += position;
				position = 0;
			}
			if (position + count > this.sample_count)
			{
				count = this.sample_count - position;
			}
			

			if (count <= 0)
			{
				// nothing to delete
				return;
			}

			// transform to raw sample unit
			count *= this.channel_count;
			position *= this.channel_count;

			// The buffer shrinks into a new array built from the part before the gap and the part
			// after it.
			float[] newbuf = new float[ this.samples.Length - count ];

			for (int i = 0; i < position; i++)
			{
				newbuf[i] = this.samples[i];
			}
			int ind = position + count;
			int dst = position;
			while (ind < this.samples.Length)
			{
				newbuf[dst] = this.samples[ind];
				ind++;
				dst++;
			}
			
			this.samples = newbuf;
			this.sample_count -= count / this.channel_count;
		}

		public AudioBuffer CreateBufferFromTimeSegment( double start, double length )
		{
			// Start and length are truncated to whole frames; for example, 48000 Hz with start 1.5
			// and length 0.25 copies 12000 frames from frame 72000. InsertSamples shortens the
			// segment if the source ends first.
			int new_count = (int)(this.frequency * length);
			AudioBuffer new_buf = new AudioBuffer(0, this.frequency, this.channel_count);
			new_buf.InsertSamples(new_count, this.samples, position: 0, source_position: (int)(this.frequency*start));
			return new_buf;
		}

		/// <summary>
		/// The source must be interleaved with this buffer's channel count, and count, position and
		/// source_position are all in frames.
		/// </summary>
		public void InsertSamples(int count, float[] source, int position = 0, int source_position = 0)
		{
			if (this.channel_count <= 0)
			{
				return;
			}
			if (position < 0)
			{
				position = 0;
			}
			if (position > this.sample_count)
			{
				position = this.sample_count;
			}

			if (source_position < 0)
			{
				count += source_position;
				source_position = 0;
			}
			// The count is limited to the frames the source still holds after source_position.
			if (source_position + count > source.Length / this.channel_count)
			{
				count = source.Length / this.channel_count - source_position;
			}

			if (count <= 0)
			{
				// nothing to insert
				return;
			}

			// transform to raw sample unit
			count       *= this.channel_count;
			position    *= this.channel_count;
			source_position *= this.channel_count;

			float[] newbuf = new float[ this.sample_count * this.channel_count + count ];

			for (int i = 0; i < position; i++)
			{
				newbuf[i] = this.samples[i];
			}
			int ins = position;
			int remaining = count;
			while (remaining-- != 0)
			{
				newbuf[ins] = source[source_position++];
				ins++;
			}
			// The frames that followed the insertion point are copied after the inserted block.
			int ind = position + count;
			int dst = position;
			while (ind < newbuf.Length)
			{
				newbuf[ind] = this.samples[dst];
				ind++;
				dst++;
			}
			
			this.samples = newbuf;
			this.sample_count += count / this.channel_count;
		}
		/// <summary>
		/// Adds source × sourceAmp in place without changing the length and without clamping, so
		/// results can go past ±1. A negative position advances the source; for example, position
		/// −5, count 20 and source 0 become count 15, source 5, position 0. A negative source
		/// position instead moves the destination forward.
		/// </summary>
		public void MixSamples(int count, float[] source, float sourceAmp = 1.0f, int position = 0, int source_position = 0 )
		{
			if (this.channel_count <= 0)
			{
				return;
			}
			if (position < 0)
			{
				count += position;
				source_position -= position;
				position = 0;
			}
			if (position + count > this.sample_count)
			{
				count = this.sample_count - position;
			}
			if (count <= 0)
			{
				// nothing to insert
				return;
			}

			if (source_position < 0)
			{
				count += source_position;
				position -= source_position;
				source_position = 0;
			}
			if (source_position + count > source.Length / this.channel_count)
			{
				count = source.Length / this.channel_count - source_position;
			}

			if (count <= 0)
			{
				// nothing to insert
				return;
			}

			// transform to raw sample unit
			count         *= this.channel_count;
			position      *= this.channel_count;
			source_position *= this.channel_count;
			
			int dst = position;
			int amounttomix = count;
			while (amounttomix-- != 0)
			{
				samples[dst++] += source[source_position++] * sourceAmp;
			}
		}
		/// <summary>
		/// Opens count zeroed frames at a position clamped into 0..sample_count, using the same
		/// copy pattern as InsertSamples.
		/// </summary>
		public void InsertSilence(int count, int position = 0)
		{

			if (this.channel_count <= 0)
			{
				return;
			}
			if (position < 0)
			{
				position = 0;
			}
			if (position > this.sample_count)
			{
				position = this.sample_count;
			}

			// transform to raw sample unit
			count            *= this.channel_count;
			position         *= this.channel_count;

			float[] newbuf = new float[ this.sample_count * this.channel_count + count ];

			for (int i = 0; i < position; i++)
			{
				newbuf[i] = this.samples[i];
			}
			int ins = position;
			int remaining = count;
			while (remaining-- != 0)
			{
				newbuf[ins] = 0;
				ins++;
			}
			int ind = position + count;
			int dst = position;
			while (ind < newbuf.Length)
			{
				newbuf[ind] = this.samples[dst];
				ind++;
				dst++;
			}
			
			this.samples = newbuf;
			this.sample_count += count / this.channel_count;
		}

		/// <summary>
		/// Scales the buffer by the reciprocal of the largest magnitude. The gain is capped at
		/// maxGain after extraGain is applied.
		/// </summary>
		public void Normalize( float maxGain = float.MaxValue, float extraGain = 1.0f )
		{
			if (this.samples == null || this.samples.Length == 0)
			{
				return;
			}
			// Peak magnitude over every interleaved value.
			float max = Mathf.Abs( this.samples[0] );
			int i = 1;
			int count = this.sample_count * this.channel_count - 1;
			while (count-- != 0)
			{
				max = Mathf.Max( max, Mathf.Abs( this.samples[i] ) );
				i++;
			}
			// An all-zero buffer gets a gain of 1 before extraGain is applied. For example, a peak
			// of 0.25 gives a gain of 4, extraGain 0.5 makes it 2, and a maxGain of 1.5 would cap
			// it at 1.5.
			if (max == 0)
			{
				max = 1;
			}
			else
			{
				max = 1/max;
			}
			max = Mathf.Min( maxGain, max * extraGain );
			i = 0;
			count = this.sample_count * this.channel_count;
			while (count-- != 0)
			{
				this.samples[i] *= max;
				i++;
			}
		}

		public void Clamp( float min = -1, float max = 1 )
		{
			if (this.samples == null || this.samples.Length == 0)
			{
				return;
			}
			int i = 0;
			int count = this.sample_count * this.channel_count;
			while (count-- != 0)
			{
				this.samples[i] = Mathf.Clamp( this.samples[i], min, max );
				i++;
			}
		}

		// generate max abs value per output sample, source_samples_per_output samples shall be combined into one sample in output
		public float[] GenerateAmplitudesFast(int source_samples_per_output)
		{
			// Output holds one peak per channel for each full block of frames, interleaved the
			// same way; for example, 1000 frames in blocks of 300 give 3 outputs per channel, and
			// the last 100 frames are ignored. Returns null for a negative block size or an empty
			// buffer.
			if (source_samples_per_output < 0 || this.channel_count == 0 || this.sample_count == 0)
			{
				return null;
			}
			if (source_samples_per_output == 0)
			{
				source_samples_per_output = 1;
			}
			int out_count = this.sample_count / source_samples_per_output;
			float[] output_buffer = new float[out_count * this.channel_count];

			if (this.channel_count > 1)
			{
				int d = 0;
				int s = 0;
				while (d < out_count * this.channel_count)
				{
					// For each channel, steps through the block by channel_count so that only that
					// channel's values are compared.
					for (int c = 0; c < this.channel_count; c++)
					{
						int index = s + c;
						float val = Mathf.Abs(samples[index]);
						index += this.channel_count;
						int tosample = source_samples_per_output-1;
						while (tosample-- != 0)
						{
							val = Mathf.Max( Mathf.Abs(samples[index]), val);
							index += this.channel_count;
						}
						output_buffer[d++] = val;
					}
					s += source_samples_per_output * this.channel_count;
				}
			}
			else if (this.channel_count == 1)
			{
				int d = 0;
				int s = 0;

				while (d < out_count)
				{
					float val = Mathf.Abs(samples[s++]);
					int tosample = source_samples_per_output-1;
					while (tosample-- != 0)
					{
						val = Mathf.Max( Mathf.Abs(samples[s++]), val);
					}
					output_buffer[d++] = val;
				}
			}

			return output_buffer;
		}

		public void DownMixToMono()
		{
			if (this.channel_count > 1)
			{
				// Averages the channels of each frame; for example, stereo 0.4 and −0.2 become
				// 0.1. The frame count and frequency stay the same.
				float[] obuf = new float[this.sample_count];
				float mulby = 1.0f/this.channel_count;
				int smp = 0;
				int inp = 0;
				while (smp < this.sample_count)
				{
					float val = this.samples[inp++];
					int count = this.channel_count-1;
					while (count-- != 0)
					{
						val += this.samples[inp++];
					}
					obuf[smp++] = val*mulby;
				}
				this.channel_count = 1;
				this.samples = obuf;
			}
		}

		public void InterpolatedResample(int new_frequency = 48000)
		{
			// Both branches go through InterpolatedUpsample, which handles higher and lower target
			// rates alike.
			if (new_frequency > this.frequency)
			{
				InterpolatedUpsample(new_frequency);
			}
			else
			{
				InterpolatedUpsample(new_frequency);
			}
		}

		void InterpolatedUpsample(int new_frequency = 48000)
		{
			if (new_frequency == this.frequency)
			{
				return;
			}
			
			if (this.channel_count == 0)
			{
				this.frequency = new_frequency;
				return;
			}

			// The new frame count keeps the duration, measured at the old rate; for example, 44100
			// frames at 44100 Hz resampled to 48000 Hz give 48000 frames. Each output frame n
			// reads source position n × scale.
			int new_count = CalculateSampleIndex(CalculateTime(sample_count), new_frequency);
			double scale = (double)this.frequency / new_frequency;
			float[] new_samples = new float[new_count*this.channel_count];

			// mono, stereo and multi channel algorithm need to be separate to get good performance (otherwise inner loops will have if statements)
			// algorithms will still be similar, so any changes to one version must be propagated to the other versions
			if (this.channel_count > 1)
			{
				int n=0;
				int s=0;
				// Outputs below this bound keep their source position under sample_count − 3, so
				// the next frame always exists and the loop needs no bounds checks. For example,
				// 44100 frames at scale 0.91875 give 47996 unchecked outputs. With fewer than 3
				// frames the bound is negative and every output goes through the checked loop.
				int end_of_accurate = (int)System.Math.Floor((this.sample_count-3)/scale);
				for (; n < end_of_accurate; n++)
				{
					double idx = n * scale;
					// idx is index in this.samples, linearly interpolate src[val-i..val+i+1].
					int valint = (int)System.Math.Floor(idx);
					// For example, n = 1 at scale 0.91875 interpolates 91.875% of the way from
					// frame 0 to frame 1.
					float valfrac = (float)(idx - valint);

					valint *= this.channel_count;
					int valint2 = valint + this.channel_count;
					int c = this.channel_count;
					while (c-- != 0)
					{
						// for each channel: interpolate linearly
						float v = this.samples[valint++];
						new_samples[s++] = v + (this.samples[valint2++] - v) * valfrac; // lerp
					}
				}
				int len = this.sample_count * this.channel_count;
				// Remaining outputs near the end check each read against the array length.
				for (; n < new_count; n++)
				{
					double idx = n * scale;
					// idx is index in this.samples, linearly interpolate src[val-i..val+i+1].
					int valint = (int)System.Math.Floor(idx);
					float valfrac = (float)(idx - valint);

					valint *= this.channel_count;
					int valint2 = valint + this.channel_count;
					int c = this.channel_count;
					while (c-- != 0)
					{
						// for each channel: interpolate linearly
						if (valint < len)
						{
							if (valint2 < len)
							{
								float v = this.samples[valint++];
								new_samples[s++] = v + (this.samples[valint2++] - v) * valfrac; // lerp
							}
							else
							{
								// edge case
								new_samples[s++] = this.samples[valint++];
							}
						}
						else
						{
							// edge case - 2: repeats the frame before
							new_samples[s] = new_samples[s - this.channel_count];
							s++;
						}
					}
				}
			}
			else if (this.channel_count == 1)
			{
				int n=0;
				int s=0;
				// Mono form of the same scheme; channel_count is 1 here, so frame and float
				// indices match.
				int end_of_accurate = (int)System.Math.Floor((this.sample_count-3)/scale);
				for (; n < end_of_accurate; n++)
				{
					double idx = n * scale;
					// idx is index in this.samples, linearly interpolate src[val-i..val+i+1].
					int valint = (int)System.Math.Floor(idx);
					float valfrac = (float)(idx - valint);

					valint *= this.channel_count;
					int valint2 = valint + this.channel_count;
					// for each channel: interpolate linearly
					float v = this.samples[valint++];
					new_samples[s++] = v + (this.samples[valint2++] - v) * valfrac; // lerp
				}
				int len = this.sample_count * this.channel_count;
				for (; n < new_count; n++)
				{
					double idx = n * scale;
					// idx is index in this.samples, linearly interpolate src[val-i..val+i+1].
					int valint = (int)System.Math.Floor(idx);
					float valfrac = (float)(idx - valint);

					valint *= this.channel_count;
					int valint2 = valint + this.channel_count;
					// for each channel: interpolate linearly
					if (valint < len)
					{
						if (valint2 < len)
						{
							float v = this.samples[valint++];
							new_samples[s++] = v + (this.samples[valint2++] - v) * valfrac; // lerp
						}
						else
						{
							// edge case
							new_samples[s++] = this.samples[valint++];
						}
					}
					else
					{
						// edge case - 2: repeats the sample before
						new_samples[s] = new_samples[s - 1];
						s++;
					}
				}
			}

			// All three fields are replaced together, so the length relation holds again after
			// resampling.
			this.sample_count = new_count;
			this.samples = new_samples;
			this.frequency = new_frequency;
		}

		/// <summary>
		/// Resamples without interpolation: each output frame copies source frame floor(n × scale).
		/// It keeps the same duration rule and the same split into an unchecked loop and a checked
		/// tail as InterpolatedUpsample.
		/// </summary>
		public void QuickResample(int new_frequency = 48000)
		{
			if (new_frequency == this.frequency)
			{
				return;
			}
			
			if (this.channel_count == 0)
			{
				this.frequency = new_frequency;
				return;
			}

			int new_count = CalculateSampleIndex(CalculateTime(sample_count), new_frequency);
			double scale = (double)this.frequency / new_frequency;
			float[] new_samples = new float[new_count*this.channel_count];

			// mono, stereo and multi channel algorithm need to be separate to get good performance (otherwise inner loops will have if statements)
			// algorithms will still be similar, so any changes to one version must be propagated to the other versions
			if (this.channel_count > 1)
			{
				int n=0;
				int s=0;
				// The unchecked loop stops 3 outputs before the last frame that the scale reaches,
				// so floor(n × scale) stays inside the array.
				int end_of_accurate = (int)System.Math.Floor(this.sample_count/scale)-3;
				for (; n < end_of_accurate; n++)
				{
					int val = (int)System.Math.Floor(n * scale);
					val *= this.channel_count;
					int c = this.channel_count;
					while (c-- != 0)
					{
						float v = this.samples[val++];
						new_samples[s++] = v;
					}
				}
				int len = this.sample_count * this.channel_count;
				for (; n < new_count; n++)
				{
					int val = (int)System.Math.Floor(n * scale);
					val *= this.channel_count;
					int c = this.channel_count;
					while (c-- != 0)
					{
						if (val < len)
						{
							float v = this.samples[val++];
							new_samples[s++] = v;
						}
						else
						{
							// edge case
							new_samples[s++] = new_samples[s];
						}
					}
				}
			}
			else if (this.channel_count == 1)
			{
				int n=0;
				int s=0;
				int end_of_accurate = (int)System.Math.Floor(this.sample_count/scale)-3;
				for (; n < end_of_accurate; n++)
				{
					int val = (int)System.Math.Floor(n * scale);
					float v = this.samples[val];
					new_samples[s++] = v;
				}
				int len = this.sample_count * this.channel_count;
				for (; n < new_count; n++)
				{
					int val = (int)System.Math.Floor(n * scale);
					if (val < len)
					{
						float v = this.samples[val];
						new_samples[s++] = v;
					}
					else
					{
						// edge case
						new_samples[s++] = new_samples[s];
					}
				}
			}

			this.sample_count = new_count;
			this.samples = new_samples;
			this.frequency = new_frequency;
		}

		/// <summary>
		/// Returns the internal array, not a copy: writes through it change the buffer, and methods
		/// that build new arrays (insert, delete, down-mix, resample) leave an earlier reference
		/// stale.
		/// </summary>
		public float[] GetSamples()
		{
			return this.samples;
		}
	}
}
