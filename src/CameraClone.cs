/*
 * Each frame copies the source camera's position, rotation, scale and, with copyAspect, its aspect
 * onto this object's Camera, and does nothing when either camera is missing.
 */
using UnityEngine;

public class CameraClone : MonoBehaviour
{
	public Camera source;
	public bool copyAspect = true;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (GetComponent<Camera>() != null && source != null)
		{
			if (copyAspect)
			{
				GetComponent<Camera>().aspect = source.aspect;
			}

			GetComponent<Camera>().transform.position = source.transform.position;
			GetComponent<Camera>().transform.rotation = source.transform.rotation;
			GetComponent<Camera>().transform.localScale = source.transform.localScale;
		}
	}
}
