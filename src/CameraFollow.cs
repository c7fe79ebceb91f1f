using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    [HideInInspector]
    public bool isFinished;

    private void LateUpdate()
    {
        // Once the run is over the car is gone, so the camera stays where it is.
        if (!isFinished)
        {
            transform.position = target.position + offset;
        }
    }
}
