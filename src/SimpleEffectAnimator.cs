/*
 * Moves the object to local Y effectSize over effectTime with a circular ease-out, then destroys
 * it.
 */
using UnityEngine;
using DG.Tweening;

public class SimpleEffectAnimator : MonoBehaviour {

    public float effectTime;
    public float effectSize;

    void Start() {
        transform.DOLocalMoveY(effectSize, effectTime).SetEase(Ease.OutCirc).OnComplete(() => { Destroy(gameObject); });
    }
}
