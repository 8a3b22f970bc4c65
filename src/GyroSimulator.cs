/*
 * Rotates the object from mouse movement while a chosen mouse button is held down. Pressing the
 * button locks the cursor, and Update then turns scaled mouse deltas into two angles that are
 * applied as axis rotations on top of the rotation captured in Start. Releasing the button or
 * disabling the component unlocks the cursor.
 */
using UnityEngine;

public class GyroSimulator : MonoBehaviour{

	public enum MouseButton { LEFT = 0, RIGHT = 1, MIDDLE = 2 } 
	public MouseButton mouseButton = MouseButton.RIGHT;

	public Vector3 rotationAxisX = new Vector3(0, 1, 0);
	public Vector3 rotationAxisY = new Vector3(-1, 0, 0);

	public bool mouseX_first = false;

	private string[] mouseAxisArray = { "Mouse X", "Mouse Y" };
	public Vector2 sensibility = new Vector2(2, 2);
	
	private Vector2 angles = new Vector2(0, 0);
	
	private Quaternion initialRotation;
	
	private bool mouseLocked;
	private int ignoreFirstDeltas;
	
	private void GrabMouse(){
		if(!mouseLocked){
			mouseLocked = true;
			// The first two non-zero deltas after locking are dropped, so the cursor jump caused
			// by the lock does not spin the object.
			ignoreFirstDeltas = 2;
			Cursor.lockState = CursorLockMode.Locked;
		}
	}
	
	private void ReleaseMouse(){
		if(mouseLocked){
			mouseLocked = false;
			Cursor.lockState = CursorLockMode.None;
		}
	}
	
	void Start () {
		initialRotation = transform.rotation;
		angles = new Vector2(0, 0);
		mouseLocked = false;
	}
	
	void OnDisable() {
		ReleaseMouse();
	}
	
	void Update () {
		if(Input.GetMouseButtonDown((int)mouseButton)){
			GrabMouse();
		}
		
		if(Input.GetMouseButtonUp((int)mouseButton)){
			ReleaseMouse();
		}
		
		if(mouseLocked){
			Vector2 rawDelta = Vector2.Scale(new Vector2(
				Input.GetAxis(mouseAxisArray[0]), 
				Input.GetAxis(mouseAxisArray[1])), sensibility);
			
			// Zero deltas do not use up the skip count.
			if(rawDelta.magnitude > 0 && ignoreFirstDeltas > 0){
				ignoreFirstDeltas--;
			}else{
				// With sensibility 2, an axis reading of 0.5 adds 1 degree. The % keeps the sign,
				// so each angle stays within -360..360; for example, 359 + 1 wraps to 0.
				angles += rawDelta;
				angles.x %= 360;
				angles.y %= 360;
				
				Quaternion rotX = Quaternion.AngleAxis(angles.x, rotationAxisX);
				Quaternion rotY = Quaternion.AngleAxis(angles.y, rotationAxisY);
				
				// Swapping the factors changes which axis rotation is applied inside the frame of
				// the other.
				if(mouseX_first == true){
					transform.rotation = initialRotation * rotY * rotX;
				}else{
					transform.rotation = initialRotation * rotX * rotY;
				}
			}
		}
    }
}
