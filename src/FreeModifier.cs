/*
 * Rounds a procedural image's corners with four radii set in the inspector, which are returned
 * unchanged whatever the image's size.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

[ModifierID("Free")]
public class FreeModifier : ProceduralImageModifier {
    [SerializeField]
    Vector4 radius;
    public Vector4 Radius {
        get {
            return radius;
        }
        set {
            radius = value;
        }
    }

    public override Vector4 CalculateRadius(Rect imageRect) {
        return radius;
    }
}
