/*
 * Bundles an image's size, pixel-to-world scale, four corner radii and border width into one
 * value.
 */
namespace UnityEngine.UI.ProceduralImage {
    public struct ProceduralImageMaterialInfo {
        public float width;
        public float height;
        public float pixelWorldScale;
        public Vector4 radius;
        public float borderWidth;

        public ProceduralImageMaterialInfo(float width, float height, float pixelWorldScale, Vector4 radius, float borderWidth) {
            this.width = width;
            this.height = height;
            this.pixelWorldScale = pixelWorldScale;
            this.radius = radius;
            this.borderWidth = borderWidth;
        }

        public override string ToString() {
            // Prints every field as key:value pairs on one line, shortening pixelWorldScale to pws
            // and borderWidth to bw.
            return $"width:{width},height:{height},pws:{pixelWorldScale},radius:{radius},bw:{borderWidth}";
        }
    }
}
