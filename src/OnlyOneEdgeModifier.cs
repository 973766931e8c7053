/*
 * Rounds only the two corners along one chosen edge of a procedural image with a single radius,
 * leaving the other two corners square.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

[ModifierID("Only One Edge")]
public class OnlyOneEdgeModifier : ProceduralImageModifier {
    public enum ProceduralImageEdge { Top, Bottom, Left, Right };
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
    [SerializeField]
    ProceduralImageEdge side;
    public ProceduralImageEdge Side {
        get {
            return side;
        }
        set {
            side = value;
        }
    }

    public override Vector4 CalculateRadius(Rect imageRect) {
        // The components run around the rect in order, so each edge sets two neighbouring
        // components and Left wraps from w back to x. An enum value outside the four names gives
        // no rounding.
        switch(side) {
            case ProceduralImageEdge.Top:
                return new Vector4(radius, radius, 0, 0);
            case ProceduralImageEdge.Right:
                return new Vector4(0, radius, radius, 0);
            case ProceduralImageEdge.Bottom:
                return new Vector4(0, 0, radius, radius);
            case ProceduralImageEdge.Left:
                return new Vector4(radius, 0, 0, radius);
            default:
                return new Vector4(0, 0, 0, 0);
        }
    }
}
