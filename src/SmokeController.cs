/*
 * Smoke backdrop: fading out only fires the animator's FadeOut trigger and returns at once, fading
 * in tweens the point light to lightColor and waits the fade time, and settings tween the backdrop
 * material colour over five seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class SmokeController : BackdropScreen
{
    [SerializeField]
    private Renderer backdrop;
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Light pointLight;
    [SerializeField]
    private Color lightColor;
        
    protected override IEnumerator FadeOut(float t)
    {
        animator.enabled = true;
        animator.SetTrigger("FadeOut");
            
        yield break;
    }

    public override IEnumerator FadeIn(float t)
    {
        // Fade in the light
        pointLight.DOColor(lightColor, t);
        
        yield return new WaitForSeconds(t);
    }

    public override void ApplySettings(Color settings)
    {
        // Set backdrop
        backdrop.material.DOColor(settings, 5);
    }
}
