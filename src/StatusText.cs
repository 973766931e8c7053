/*
 * Animates status messages on TextMeshPro labels. SetText fades a label in while scaling it up
 * from small, then moves it toward a target after a delay. An empty string instead fades the label
 * out and destroys its GameObject. CreateNextText clones the template label under this object at
 * the start position. BracketText only logs its text.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class StatusText : MonoBehaviour {

    public QualeniaAnimHelper animHelper;
    public TextMeshProUGUI text;

    public Transform startPosition;
    public Transform moveToPosition;

    public Color finalColor = Color.white;
    public float fadeTime = 0.2f;
    public float minTime = 0.75f;
    public com.belvaro.QualeniaLog Logger = com.belvaro.QualeniaLogger.GetLog("battleboard");

    private WaitStartAnim mLastWait;

    public void SetText(TextMeshProUGUI textMesh, string s)
    {
        // Only an exact empty string triggers removal; a null string goes down the display path.
        if (s == string.Empty)
        {
            DOTween.To(() => textMesh.color, (c) => textMesh.color = c, Color.clear, fadeTime)
                .OnComplete(() => Destroy(textMesh.gameObject));
            return;
        }

        Logger.Log("#statustext# " + s);

        textMesh.text = s;

        textMesh.color = Color.clear;
        
        Sequence seq = DOTween.Sequence();
        // With the defaults, fade-in takes 0.06 s (0.2 × 0.3), then the move waits 0.375 s (0.75 ×
        // 0.5) and lasts 0.2 s.
        seq.Append(DOTween.To(() => textMesh.color, (c) => textMesh.color = c, finalColor, fadeTime * 0.3f));

        seq.Append(textMesh.transform.DOLocalMove(moveToPosition.localPosition, fadeTime)
            .SetDelay(minTime * 0.5f));

        seq.Play();

        // The scale from 0.2 to 1 runs alongside the sequence over 0.4 × fadeTime, 0.08 s by
        // default.
        textMesh.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        textMesh.transform.DOScale(Vector3.one, fadeTime * 0.4f);
    }

    public void BracketText(string txt, Action act)
    {
        com.belvaro.QualeniaLogger.Log("Status text is disabled for now. txt = {0}", txt);
    }

    private TextMeshProUGUI CreateNextText()
    {
        var a = Instantiate(text.gameObject);
        a.transform.SetParent(this.transform, false);
        a.transform.localPosition = startPosition.localPosition;
        return a.GetComponent<TextMeshProUGUI>();
    }
}
