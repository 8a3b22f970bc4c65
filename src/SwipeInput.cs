using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Classifies a single-finger gesture when the finger lifts: a tap, or a swipe along its dominant
/// axis.
/// </summary>
public class SwipeInput : MonoBehaviour {

	private Vector3 fp;   //first touch position
	private Vector3 lp;   //last touch position
	private float dragDistance;  //minimum distance for a swipe to be registered

	public UnityEvent Tap;
	public UnityEvent SwipeRight;
	public UnityEvent SwipeLeft;
	public UnityEvent SwipeUp;
	public UnityEvent SwipeDown;

	void Start() {
		// Integer math truncates: a 1080-pixel screen gives 162 pixels.
		dragDistance = Screen.height * 15 / 100; //dragDistance is 15% height of the screen
	}

	void Update() {
		// Frames with two or more fingers are ignored, so a gesture where a second finger lands is
		// never classified.
		if (Input.touchCount == 1) // user is touching the screen with a single touch
		{
			Touch touch = Input.GetTouch(0); // get the touch
			if (touch.phase == TouchPhase.Began) //check for the first touch
			{
				fp = touch.position;
				lp = touch.position;
			}
			else if (touch.phase == TouchPhase.Moved) // update the last position based on where they moved
			{
				lp = touch.position;
			}
			else if (touch.phase == TouchPhase.Ended) { //check if the finger is removed from the screen
			
				lp = touch.position;  //last touch position

				//Check if drag distance is greater than 15% of the screen height
				if (Mathf.Abs(lp.x - fp.x) > dragDistance || Mathf.Abs(lp.y-fp.y) > dragDistance) {//It's a drag
					//check if the drag is vertical or horizontal
					if (Mathf.Abs(lp.x - fp.x) > Mathf.Abs(lp.y - fp.y)) {   //If the horizontal movement is greater than the vertical movement...
						if ((lp.x > fp.x))  //If the movement was to the right)
							{   //Right swipe
								SwipeRight.Invoke();
							} 
						else 
						{   //Left swipe
								SwipeLeft.Invoke();
						}
					} 
					else
					{   //the vertical movement is greater than the horizontal movement
						if (lp.y > fp.y)  //If the movement was up
						{   //Up swipe
							SwipeUp.Invoke();
						} 
						else 
						{   //Down swipe
							SwipeDown.Invoke();
						}
					}
				}
				else 
				{   //It's a tap as the drag distance is less than 15% of the screen height
					Tap.Invoke();
				}
			}
		}
	}
}
