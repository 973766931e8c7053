/*
 * Rounds all four corners of a procedural image by the same inspector-set radius, ignoring the
 * image's size.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

[ModifierID("Uniform")]
public class UniformModifier : ProceduralImageModifier {
    [SerializeField]
    float radius;
    public float Radius {
        get {
            return radius;
        }
        set {
            radius = value;
        }
    }

    public override Vector4 CalculateRadius(Rect imageRect) {
        float r = radius;
        return new Vector4(r, r, r, r);
    }
}
