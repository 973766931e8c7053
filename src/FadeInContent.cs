/*
 * Fades the assigned canvas group to full opacity over 0.4 seconds, starting 0.05 seconds after
 * Awake.
 */
using DG.Tweening;
using UnityEngine;

public class FadeInContent : MonoBehaviour
{
    [SerializeField]
    CanvasGroup canvasGroup;
    void Awake()
    {
        canvasGroup.DOFade(1, 0.4f).SetDelay(0.05f);
    }
}
