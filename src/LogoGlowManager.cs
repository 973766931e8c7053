/*
 * Pulses a logo glow: after a pause its alpha moves at 0.3 per second between 0.01 and 0.549 while
 * its width follows alpha times 1500, so 0.3 gives 450. When alpha reaches zero it waits a random
 * 5.4 to 8.5 seconds before the next pulse. Ten seconds after start the logo canvas fades out over
 * 2 seconds and is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class LogoGlowManager : MonoBehaviour
{
    public RectTransform rectTransform;

    public Image image;
    public CanvasGroup logoCanvas;

    private int _colorDirection = -1;
    private float _emulationPauseTime;
    /// <summary>
    /// -1 marks the glow as animating; any other value is the pause length to wait, starting with
    /// one second.
    /// </summary>
    private float _emulationStartTime = 1f;

    void Start()
    {
        Invoke("RemoveLogo", 10f);
    }

    void Update()
    {
        if (_emulationStartTime == -1f)
        {
            Color newColor = image.color;
            newColor.a = newColor.a + _colorDirection * Time.deltaTime * 0.3f;

            if (newColor.a <= 0f)
            {
                newColor.a = 0.01f;
                _colorDirection *= -1;
                _emulationPauseTime = 0f;
                _emulationStartTime = Random.Range(5.4f, 8.5f);
            }
            if (newColor.a >= 0.55)
            {
                newColor.a = 0.549f;
                _colorDirection *= -1;
            }

            Vector2 newSizeDelta = rectTransform.sizeDelta;
            newSizeDelta.x = 1500 * newColor.a;
            rectTransform.sizeDelta = newSizeDelta;
            image.color = newColor;
        }
        else
        {
            _emulationPauseTime += Time.deltaTime;
            if (_emulationPauseTime >= _emulationStartTime)
            {
                _emulationStartTime = -1f;
            }
        }
    }

    private void RemoveLogo()
    {
        logoCanvas.DOFade(0f, 2f).OnComplete(() => Destroy(logoCanvas.gameObject));
    }
}
