/*
 * Cycles a backdrop through a set of sprites, cross-fading between two images with an animator
 * trigger, and fades the whole group in and out with DOTween. Start shows a random sprite. Every
 * cycleEvery seconds, Update copies the incoming sprite into image1, and NextImage then loads the
 * following sprite into image2 and fires the fade.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ImageFader : BackdropScreen {
    [SerializeField]
    private CanvasGroup root;
    [SerializeField]
    private Image image1;
    [SerializeField]
    private Image image2;
    [SerializeField]
    private Sprite[] sources;
    [SerializeField]
    private float cycleEvery = 6.0f;

    int mShowIndex = 0;

    float mNextCycle;

    // Start is called before the first frame update
    void Start() {
        mNextCycle = Time.time + cycleEvery;
        mShowIndex = Random.Range(0, sources.Length);
        image1.sprite = sources[mShowIndex];
        GetComponent<Animator>().SetTrigger("Fade");
    }

    void NextImage() {
        // Wraps to the first sprite, so with three sources index 2 advances to 0.
        mShowIndex = (mShowIndex + 1) % sources.Length;
        image2.sprite = sources[mShowIndex];
        GetComponent<Animator>().SetTrigger("Fade");
        mNextCycle = Time.time + cycleEvery;
    }

    void Update() {
        if (Time.time > mNextCycle) {
            image1.sprite = image2.sprite;
            NextImage();
        }
    }

    protected override IEnumerator FadeOut(float fadeTime) {
        yield return root.DOFade(0, fadeTime).WaitForCompletion();
    }

    public override IEnumerator FadeIn(float fadeTime) {
        root.alpha = 0;
        yield return root.DOFade(1f, fadeTime).WaitForCompletion();
    }
}
