/*
 * Each frame scales this object to the source camera's aspect: with matchWidth the height is
 * divided by the aspect, otherwise the width is multiplied by it, for example to 1.78 at 16:9.
 */
using UnityEngine;

public class CameraAspectMatch : MonoBehaviour
{
	public Camera source;
	public bool matchWidth;
	public float scaleXY = 1;
	public float scaleZ = 1;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (source != null)
		{
			float xScale = scaleXY;
			float yScale = scaleXY;
			if (matchWidth)
			{
				if (source.aspect != 0)
				{
					yScale /= source.aspect;
				}
			}
			else
			{
				xScale *= source.aspect;
			}
			transform.localScale = new Vector3(xScale, yScale, scaleZ);
		}
	}
}
