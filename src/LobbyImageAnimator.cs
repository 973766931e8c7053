/*
 * Runs a looping slideshow: image2 fades in the next sprite while growing to 1.3 times its base
 * size over zoomTime, and the tween's completion calls StartNext again. image1 keeps the previous
 * sprite behind it. One second after each change, the particle system named after the new sprite
 * replaces the previous one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LobbyImageAnimator : MonoBehaviour
{
    public Sprite[] sprites;
    public ParticleSystem[] particles;
    public Image image1;
    public Image image2;
    public float zoomTime;

    private Vector2 _baseSize;
    private ParticleSystem _currentParticles;
    private int _currentIdx;
    
    private RectTransform _rt1;
    private RectTransform _rt2;

    // Use this for initialization
    void Start ()
    {
        _rt1 = image1.gameObject.GetComponent<RectTransform>();
        _rt2 = image2.gameObject.GetComponent<RectTransform>();

        _baseSize = _rt1.sizeDelta;

        // StartNext increments the index before using it, so the first sprite shown is the one
        // after this random index, and sprites must not be empty.
        _currentIdx = Random.Range(0, sprites.Length);
        StartNext();
    }

    void StartNext()
    {
        if (_currentParticles != null)
        {
            _currentParticles.enableEmission = false;
            if (_currentParticles.gameObject.name == "Particle(Blue Dragon 16_9)")
            {
                _currentParticles.gameObject.SetActive(false);
            }
        }

        // image1 takes over the picture image2 was showing, so that picture stays visible while
        // image2 fades in from alpha 0.
        image1.sprite = image2.sprite;
        _rt1.sizeDelta = _rt2.sizeDelta;

        _currentIdx++;
        if (_currentIdx >= sprites.Length)
        {
            _currentIdx = 0;
        }

        image2.sprite = sprites[_currentIdx];
        image2.color = new Color(1f, 1f, 1f, 0f);
        image2.DOColor(Color.white, 2.5f);
        _rt2.sizeDelta = _baseSize;

        // Each cycle lasts zoomTime, and the 2.5 s colour fade runs independently of it.
        _rt2.DOSizeDelta(_baseSize * 1.3f, zoomTime)
            .OnComplete(StartNext);

        Invoke("NextParticle", 1.0f);
    }

    private void NextParticle()
    {
        if (_currentParticles != null)
        {
            _currentParticles.gameObject.SetActive(false);
        }

        _currentParticles = GetParticlesBySpriteName(image2.sprite.name);

        if (_currentParticles != null)
        {
            _currentParticles.gameObject.SetActive(true);
            _currentParticles.enableEmission = true;
        }
    }


    /// <summary>
    /// Returns the particle system whose object is named Particle(&lt;sprite name&gt;), or null
    /// when none matches.
    /// </summary>
    ParticleSystem GetParticlesBySpriteName(string spriteName)
    {
        return particles
            .ToList()
            .FirstOrDefault(p => p.gameObject.name == $"Particle({spriteName})");
    }

    private void InitNextSprite()
    {
    }
}
