/*
 * Supplies a camera target's vertical field of view. It is either set directly, derived from a
 * horizontal value for the camera's aspect, or the narrower of the two when both are positive.
 */
using System;
using UnityEngine;

namespace epic.ui
{
    public class CameraManagerPoint : MonoBehaviour
    {
        [SerializeField]
        private float _verticalFov;

        [SerializeField]
        private float _horizontalFov;

        private static float horzToVert(float hfov, float aspect)
        {
            var r_hfov = (float)(hfov * Math.PI / 180.0);
            // Vertical FOV is 2·atan(tan(h/2)/aspect). For example, h = 90° at aspect 2 gives
            // 2·atan(0.5) ≈ 53.1°.
            var t = (float)Math.Tan(r_hfov * 0.5) / aspect;
            var r_vfov = (float)Math.Atan(t) * 2f;
            return (float)(r_vfov * 180.0 / Math.PI);
        }

        public float GetFov(Camera cam)
        {
            // A non-positive value marks a field as unset.
            if (_horizontalFov <= 0) return _verticalFov;
            if (_verticalFov <= 0) return horzToVert(_horizontalFov, cam.aspect);
            var a = horzToVert(_horizontalFov, cam.aspect);
            return Mathf.Min(a, _verticalFov);
        }
    }
}
