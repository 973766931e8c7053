using com.belvaro;
using UnityEngine;

/// <summary>
/// A text announcement: when its turn comes the text is shown on the target, and after `time`
/// seconds the announcement object is removed.
/// </summary>
public class UITextAnimation : QualeniaAnim
{
    protected override void OnAnimStart()
    {
        var t = target != null ? target : gameObject;
        t.SetActive(true);
        foreach (var text in t.GetComponents<TMPro.TMP_Text>())
        {
            text.enabled = true;
        }
    }

    protected override void OnAnimEnd()
    {
        Destroy(gameObject);
    }
}
