/*
 * Holds a background colour; an enabled instance throws a deprecation exception on Start.
 */
using UnityEngine;

public class BackdropSettings : MonoBehaviour
{
    public Color background;

    public void Start()
    {
        throw new System.Exception("deprecated backdrop settings");
    }
}
