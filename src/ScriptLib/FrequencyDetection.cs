/*
 * For each spacing d in dividers, averages the absolute second difference |x[s] − 2x[s+d] +
 * x[s+2d]| over a window of buffer, giving one value per divider.
 */
using UnityEngine;

namespace ScriptLib
{
	public class FrequencyDetection
	{
		public FrequencyDetection()
		{

		}

		public static float[] ScanFrequencies(float[] buffer, int start, int len, int max_iterations, int[] dividers)
		{
			float[] result = new float[dividers.Length];
			// A negative start is clipped to 0 by shortening len; a window that lies beyond the
			// buffer yields all zeros.
			if (start < 0)
			{
				len += start;
				start = 0;
			}
			if (start >= buffer.Length || len <= 0)
			{
				for (int i = 0; i < dividers.Length; i++)
				{
					result[i] = 0;
				}
				return result;
			}
			if (start + len > buffer.Length)
			{
				len = buffer.Length - start;
			}
			// weighted, glorified sum of "second order derivatives" of sorts
			for (int i = 0; i < dividers.Length; i++)
			{
				int d = dividers[i];
				// top keeps s + 2d inside the window: with len 100 and d 10, s runs over 80
				// positions, or fewer if max_iterations is smaller.
				int top = len - d * 2;
				if (top > 0)
				{
					result[i] = 0;
					int iters = 0;
					int j = 0;
					for (int s = start, max = max_iterations; j < top && max-- != 0; j++, s++)
					{
						result[i] += Mathf.Abs(buffer[s] - 2 * buffer[s + d] + buffer[s + d + d]);
						iters++;
					}
					result[i] /= iters;
				}
				else
				{
					result[i] = 0;
				}
			}
			return result;
		}
	}
}
