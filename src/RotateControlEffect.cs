using UnityEngine;

/// <summary>
/// Turns the object about an axis at a steady speed, e.g. a loading indicator, until Stop.
/// </summary>
internal class RotateControlEffect : MonoBehaviour
{
    private Vector3 axis;
    private float speed;
    private bool rotating;

    /// <summary>
    /// speed is in degrees per second; a negative speed turns the other way.
    /// </summary>
    public void Rotate(Vector3 rotationAxis, float degreesPerSecond)
    {
        axis = rotationAxis;
        speed = degreesPerSecond;
        rotating = true;
    }

    public void Stop()
    {
        rotating = false;
    }

    private void Update()
    {
        if (rotating)
        {
            transform.Rotate(axis, speed * Time.deltaTime);
        }
    }
}
