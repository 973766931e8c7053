using System.Linq;
using com.belvaro;
using qualenia.cardsystem;
using UnityEngine;

/// <summary>
/// Plays its part animations one after another or together; in parallel mode each part starts
/// `delay` seconds after the one before. Parameters set on it are handed to every part.
/// </summary>
public class QualeniaSeqAnim : QualeniaAnim
{
    public QualeniaAnim[] anims;
    public SeqAnim.Mode animMode = SeqAnim.Mode.Sequential;
    public float delay;

    public override IQualeniaAnim CreateAnim()
    {
        var parts = (anims ?? new QualeniaAnim[0]).Where(a => a != null).ToArray();
        foreach (var a in parts)
        {
            foreach (var p in parameters)
            {
                if (p.Value is GameObject) a.SetObjectParameter(p.Key, (GameObject)p.Value);
                else if (p.Key == ValueParameter) a.SetStringValueParameter(p.Value as string);
            }
        }

        var steps = parts.Select(a => a.CreateAnim()).ToArray();
        if (animMode == SeqAnim.Mode.Parallel)
        {
            var delayed = steps.Select((s, i) => delay > 0f && i > 0
                ? Animations.Sequential(QualeniaWaitAnim.Delay(delay * i), s)
                : s).ToArray();
            return Animations.Parallel(delayed);
        }
        return Animations.Sequential(steps);
    }
}
