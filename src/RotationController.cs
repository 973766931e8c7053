/*
 * Turns the object about its Y axis each frame by the Horizontal input axis times speed.
 */
using UnityEngine;
public class RotationController : MonoBehaviour
{
    public float speed = 1.0f;

    void Update()
    {
        if (Input.GetAxis("Horizontal") != 0)
        {
            Vector3 v = transform.eulerAngles;
            v.y += Input.GetAxis("Horizontal") * speed;
            transform.eulerAngles = v;
        }
    }
}
