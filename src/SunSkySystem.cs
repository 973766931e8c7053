/*
 * Drives scene lighting from one time-of-day value between 0 and 1: each frame it interpolates
 * keyframed colors and intensities for ambient light, sun and moon, and turns the two lights about
 * their X axis. Keyframes are searched in array order and wrap from the last back to the first, so
 * their times need to ascend. Runs in edit mode too, so changing timeOfDay in the inspector
 * relights the scene at once.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorTimePoint
{
    [Range(0, 1)]
    public float time;
    public Color color;
    [Range(0, 1)]
    public float intensity;
}


[ExecuteInEditMode]
public class SunSkySystem : MonoBehaviour
{
    [Range(0, 1)]
    public float timeOfDay;       //0-1
    public ColorTimePoint[] ambientLight;
    public ColorTimePoint[] sunLight;
    public ColorTimePoint[] moonLight;
    public Light sun;
    public Light moon;
    [Range(0, 360)]
    public float sunYRotate;

    // Interpolate the timePoints 
    public void Lerp(float t, ColorTimePoint[] points, out Color outColor, out float outIntensity)
    {
        // No keyframes give black at zero intensity; a single keyframe is returned unchanged for
        // every t.
        if (points == null || points.Length == 0)
        {
            outIntensity = 0;
            outColor = Color.black;
            return;
        }

        if (points.Length == 1)
        {
            outIntensity = points[0].intensity;
            outColor = points[0].color;
            return;
        }

        for (int i = 0; i < points.Length - 1; i++)
        {
            // Finds the pair whose times bracket t, with the lower bound inclusive and the upper
            // exclusive.
            if (t >= points[i].time && t < points[i + 1].time)
            {
                //point(i) <= t < point(i+1)
                ColorTimePoint p0 = points[i];
                ColorTimePoint p1 = points[i + 1];
                float f = (t - p0.time) / (p1.time - p0.time);
                outColor = Color.Lerp(p0.color, p1.color, f);
                outIntensity = Mathf.Lerp(p0.intensity, p1.intensity, f);
                return;
            }
        }

        {
            //case t < timePoint[0] or t >= timePoint[last], it must be between p[last] and p[0]
            ColorTimePoint p0 = points[points.Length - 1];
            ColorTimePoint p1 = points[0];
            //change time range to (0->(1-p0.time+p1.time))
            t = t >= p0.time ? t - p0.time : 1 - p0.time + t;
            float f = t / (1 - p0.time + p1.time);
            outColor = Color.Lerp(p0.color, p1.color, f);
            outIntensity = Mathf.Lerp(p0.intensity, p1.intensity, f);
        }
    }

    void Start()
    {
    }

    void LerpLight(Light light, ColorTimePoint[] points, float rotateDiff)
    {
        float intensity;
        Color color;
        // One full turn per day; the sun is offset by -0.25 and the moon by +0.25, so they stay
        // half a turn apart, e.g. at timeOfDay 0.5 the sun sits at 90 degrees and the moon at 270.
        light.transform.localRotation = Quaternion.Euler((timeOfDay + rotateDiff) * 360f, sunYRotate, 0f);
        Lerp(timeOfDay, points, out color, out intensity);
        light.intensity = intensity;
        light.color = color;
    }

    void Update()
    {
        Color color;
        float intensity;
        Lerp(timeOfDay, ambientLight, out color, out intensity);
        RenderSettings.ambientSkyColor = color;
        RenderSettings.ambientIntensity = intensity;

        LerpLight(sun, sunLight, -0.25f);
        LerpLight(moon, moonLight, +0.25f);
    }
}
