/*
 * Saves a transform's local position, rotation and scale and writes them back onto any transform,
 * relative to its parent.
 */
using UnityEngine;

/// <summary>
/// A position, rotation and scale relative to the parent.
/// </summary>
public class TransformLocalStruct
{
    public Vector3 localPosition;
    /// <summary>
    /// Holds the local rotation: both the constructor and SetTransform use localRotation.
    /// </summary>
    public Quaternion rotation;
    public Vector3 localScale;

    public TransformLocalStruct(Vector3 localPosition, Quaternion rotation, Vector3 localScale)
    {
        this.localPosition = localPosition;
        this.rotation = rotation;
        this.localScale = localScale;
    }

    public TransformLocalStruct(Transform t) : this(t.localPosition, t.localRotation, t.localScale)
    {
    }

    public void SetTransform(Transform t)
    {
        t.localPosition = localPosition;
        t.localRotation = rotation;
        t.localScale = localScale;
    }
}
