/*
 * Keeps this object placed beside a source's parent every frame and, optionally, turned toward a
 * camera. Start fills unset references and captures the offset and rotation. Update calls
 * Relocate, which rebuilds the offset along axes derived from the line to the camera.
 */
using UnityEngine;

public class HudPositioning3D : MonoBehaviour {
	public Transform sourceObject;
	public Transform sourceParentObject;
	public Transform targetParentObject;
	public Camera cam;

	public Vector3 up    = new Vector3( 0, 1, 0);
	public Vector3 right = new Vector3( 1, 0, 0);
	public Vector3 forward = new Vector3( 0, 0, 0);

	public Vector3 relativePosition = new Vector3 ( 0, 0, 0);
	public bool readOnStart = true;
	public Vector3 relativeRotation = new Vector3 (0, 0, 0);
	public bool readRotationOnStart = true;
	public bool rotate = true;
	public bool readOnUpdate = false;
	public bool positionWorldRelative = false;
	public bool orientWorldRelative = false;

	private bool initialized;

	void Start () {
		// Relocate calls Start every frame, so this flag makes the setup run only once.
		if( initialized ) {
			return;
		}
		initialized = true;

		if( cam == null ) {
			cam = Camera.main;
		}
		if( sourceObject == null ) {
			sourceObject = transform;
		}
		if( sourceParentObject == null ) {
			sourceParentObject = sourceObject.parent;
		}
		if( targetParentObject == null ) {
			targetParentObject = transform.parent;
		}
		if( readRotationOnStart ) {
			// We only need euler angles which are easier to calculate
			relativeRotation = transform.rotation.eulerAngles;
			// Adds 180 degrees about y to the world euler angles captured from this object.
			relativeRotation.y += 180;
		}
		if( readOnStart ) {
			relativePosition = CalculateRelativePosition2D( sourceParentObject.position );
		}
	}
	/// <summary>
	/// Projects the offset from pos to sourceObject onto the up, right and forward vectors. With
	/// the default axes, an offset of (3, 4, 5) gives (3, 4, 0) because forward is zero. A zero
	/// offset gives zero.
	/// </summary>
	public Vector3 CalculateRelativePosition2D( Vector3 pos ) {
		Vector3 rel = sourceObject.position - pos;
		Vector3 rv;

		rv = new Vector3 (0, 0, 0);
		float d = rel.magnitude;
		rel.Normalize();
		rv.y = Vector3.Dot( up,    rel ) * d;
		rv.x = Vector3.Dot( right, rel ) * d;
		rv.z = Vector3.Dot( forward, rel ) * d;
		return rv;

	}
	public void Relocate() {
		Start ();

		if( readOnUpdate && sourceParentObject != null ) {
			relativePosition = CalculateRelativePosition2D( sourceParentObject.position );
		}

		if( cam != null && sourceParentObject != null ) {
			// Right is built around the line from the parent to the camera, so x moves sideways as
			// seen by the camera and a positive z moves away from it.
			Vector3 heading = ( cam.transform.position - sourceParentObject.position ).normalized;
			Vector3 rightVector;
			if( positionWorldRelative ) {
				rightVector = Vector3.Cross( heading, up ).normalized;
			} else {
				rightVector = Vector3.Cross( heading, cam.transform.up ).normalized;
			}
			transform.position = sourceParentObject.position + rightVector * relativePosition.x + up * relativePosition.y - heading * relativePosition.z;

			if( rotate ) {
				heading = ( cam.transform.position - transform.position ).normalized;
				// Skips the turn when the object sits at the camera position and the heading is
				// zero.
				if( heading.magnitude > 0 ) {
					if( orientWorldRelative ) {
						transform.rotation = Quaternion.LookRotation( heading, up ) * Quaternion.Euler( relativeRotation );
					} else {
						transform.rotation = Quaternion.LookRotation( heading, cam.transform.up ) * Quaternion.Euler( relativeRotation );
					}
				}
			}
		}
	}

	void Update () {
		Relocate ();
	}
}
