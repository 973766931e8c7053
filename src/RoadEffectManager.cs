/*
 * While animationAllowed is set, Update starts a sweep every 1.5–2.5 seconds of real time. Each
 * sweep moves the effect image upward through its parent at 700 units per second, raising its
 * alpha from 0.1 by 3 per second, and then hides the image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RoadEffectManager : MonoBehaviour
{
    public Image effectImage;

    public RectTransform effectRectTransform;
    public RectTransform parentRectTransform;

    [HideInInspector]
    public bool animationAllowed;

    private float _effectLastTime;
    private float _effectNextTimeDelta;

    public void DoEffect()
    {
        StartCoroutine(ShowEffectAnimation());
    }

    private void Update()
    {
        if (animationAllowed)
        {
            // Both timer fields start at zero, so the first allowed frame starts a sweep at once.
            if (_effectLastTime + _effectNextTimeDelta < Time.realtimeSinceStartup)
            {
                _effectLastTime = Time.realtimeSinceStartup;
                _effectNextTimeDelta = Random.Range(1.5f, 2.5f);

                DoEffect();
            }
        }
    }

    private IEnumerator ShowEffectAnimation()
    {
        effectImage.gameObject.SetActive(true);

        float parentSize = parentRectTransform.rect.height;
        float effectSize = effectRectTransform.rect.height;

        // Travel runs from -parent/2 + effect/4 to parent/2 - effect/4. With a parent of 1000 and
        // an effect of 200, that is -450 to 450, or 900 units, taking about 1.3 seconds.
        effectRectTransform.anchoredPosition = new Vector2(0, parentSize * -0.5f + effectSize * 0.25f);

        float startAlpha = 0.1f;
        float moveSpeed = 700f;

        SetEffectAlpha(startAlpha);

        while (effectRectTransform.anchoredPosition.y < parentSize * 0.5f - effectSize * 0.25f)
        {
            yield return new WaitForEndOfFrame();

            startAlpha += 3f * Time.deltaTime;
            float posY = effectRectTransform.anchoredPosition.y + moveSpeed * Time.deltaTime;
            
            effectRectTransform.anchoredPosition = new Vector2(0, posY);
            SetEffectAlpha(startAlpha);
        }

        effectImage.gameObject.SetActive(false);
    }

    private void SetEffectAlpha(float a)
    {
        Color c = effectImage.color;
        c.a = a;
        effectImage.color = c;
    }
}
