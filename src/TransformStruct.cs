using DG.Tweening;
using UnityEngine;

/// <summary>
/// A world-space position, rotation and scale that can be read from, set on or tweened onto a
/// transform.
/// </summary>
public class TransformStruct
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;

    public TransformStruct(Transform t)
    {
        position = t.position;
        rotation = t.rotation;
        localScale = t.localScale;
    }

    public TransformStruct(Vector3 position, Quaternion rotation, Vector3 localScale)
    {
        this.position = position;
        this.rotation = rotation;
        this.localScale = localScale;
    }

    public TransformStruct Translate(Vector3 delta)
    {
        return new TransformStruct(position + delta, rotation, localScale);
    }

    public void SetTransform(Transform t)
    {
        t.position = position;
        t.rotation = rotation;
        t.localScale = localScale;
    }

    /// <summary>
    /// Moves the transform to this place over time.
    /// </summary>
    public Tween Tween(Transform t, float time)
    {
        var fromPos = t.position;
        var fromRot = t.rotation;
        var fromScale = t.localScale;
        return DOTween.To(v =>
        {
            t.position = Vector3.Lerp(fromPos, position, v);
            t.rotation = Quaternion.Lerp(fromRot, rotation, v);
            t.localScale = Vector3.Lerp(fromScale, localScale, v);
        }, 0f, 1f, time).SetTarget(t);
    }
}
