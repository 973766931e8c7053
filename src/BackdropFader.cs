/*
 * Disables the current EventSystem, fades the root canvas out over 0.5 s, and has the backdrop
 * cross-fader fade the backdrop and then call `after`.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class BackdropFader : MonoBehaviour
{
    public CanvasGroup RootCanvas;
    
    public void FadeOut(Action after)
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem != null)
        {
            eventSystem.enabled = false;
        }
        
        RootCanvas.DOFade(0, .5f);
        BackdropScreenCrossFade.Instance.ForceFadeOut(after);
    }
}
