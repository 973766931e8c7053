/*
 * Base for components that turn an image rect into four corner radii, allowing one per GameObject.
 */
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage {
    [DisallowMultipleComponent]
    public abstract class ProceduralImageModifier : MonoBehaviour {
        public abstract Vector4 CalculateRadius(Rect imageRect);
    }
}
