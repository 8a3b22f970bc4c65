/*
 * Sets the target object's local rotation from a 2D input, with x as yaw and y as pitch.
 */
using UnityEngine;

public class ObjectRotate : MonoBehaviour
{
    [SerializeField]
    private GameObject rotateObject;

    void Start()
    {

    }

    void Update()
    {

    }

    public void OnRotate(Vector2 change)
    {
        rotateObject.transform.localRotation = Quaternion.Euler(new Vector3(change.y, change.x, 0));
    }

}
