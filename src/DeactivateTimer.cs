/*
 * Turns its game object off once the SoftTimer created from delay returns true from Process.
 */
using UnityEngine;
using ScriptLib;

public class DeactivateTimer : MonoBehaviour
{
	public float delay = 7;
	protected SoftTimer disableTimer;

	void Start ()
	{
		disableTimer = new SoftTimer( delay );
	}

	void Update ()
	{
		if ( disableTimer.Process() )
		{
			gameObject.SetActive( false );
		}
	}
}
