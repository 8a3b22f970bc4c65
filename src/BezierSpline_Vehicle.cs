/*
 * Moves this object along a BezierCurve, advancing progress by deltaTime / duration so that one
 * pass takes duration seconds, and optionally turns it to face along the curve tangent.
 */
using UnityEngine;

public class BezierSpline_Vehicle : MonoBehaviour {
	
	public BezierCurve spline;
	
	public float duration;

	bool goingForward = true;
	
	public bool lookForward;
	
	public BezierVechileMode mode;
	float progress;
	
	void Update ()  {
		if (goingForward) {
			progress += Time.deltaTime / duration;
			if (progress > 1) {
				if (mode == BezierVechileMode.Once) {
					progress = 1;
				}
				else if (mode == BezierVechileMode.Loop) {
					progress -= 1;
				}
				else {
					// Any other mode ping-pongs: the overshoot is reflected, so 1.05 becomes 0.95,
					// and the direction flips.
					progress = 2 - progress;
					goingForward = false;
				}
			}
		}
		else {
			progress -= Time.deltaTime / duration;
			if (progress < 0) {
				progress = -progress;
				goingForward = true;
			}
		}
		Vector3 position = spline.GetPoint(progress);
		transform.localPosition = position;
		if (lookForward) {
			transform.LookAt(position + spline.GetDirection(progress));
		}
	}
}
