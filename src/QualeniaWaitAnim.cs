using UnityEngine;

/// <summary>
/// A queued step that only waits for the given time on the frame clock.
/// </summary>
public class QualeniaWaitAnim : IQualeniaAnim
{
    private readonly float _time;
    private float _endTime;

    public QualeniaWaitAnim(float time)
    {
        _time = time;
    }

    public static QualeniaWaitAnim Delay(float time)
    {
        return new QualeniaWaitAnim(time);
    }

    public void Start()
    {
        _endTime = Time.time + _time;
    }

    public void Tick() { }

    public bool IsEnded { get { return Time.time >= _endTime; } }

    public void End() { }

    public void CreateDebug(GameObject o)
    {
        o.name = "Wait " + _time;
    }
}
