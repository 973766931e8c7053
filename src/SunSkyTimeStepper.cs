/*
 * Moves a sky's time of day toward a target at a fixed rate per second, wrapping past 1 to 0; a
 * negative target means idle.
 */
using UnityEngine;

public class SunSkyTimeStepper : MonoBehaviour
{
    public SunSkySystem skySystem;
    public float timeStepPerSecond = 0.01f;

    private float mTargetTime = -1;
    public float TargetTime { get { return mTargetTime; } set { mTargetTime = value; } }

    void Start()
    {

    }

    void Update()
    {
        if (mTargetTime < 0)
            return;
        float sourceTime = skySystem.timeOfDay;
        float targetTime = mTargetTime;
        // A target behind the current time is reached forward through midnight, e.g. going from
        // 0.9 to 0.1 aims at 1.1.
        if(sourceTime > targetTime)
            targetTime += 1;
        sourceTime += Time.deltaTime * timeStepPerSecond;
        if (sourceTime >= targetTime)
        {
            sourceTime = mTargetTime;
            mTargetTime = -1;
        }
        skySystem.timeOfDay = Mathf.Repeat(sourceTime, 1);
    }
}
