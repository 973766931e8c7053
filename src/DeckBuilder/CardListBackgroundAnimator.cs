/*
 * Moves a card view back and forth with DOTween. StartAnimation records the current local position
 * and tweens toward endAnimPosition. Each finished tween calls ChangeDirection to start the next
 * leg, so the motion loops until StopAnimation kills the tweens and restores the recorded
 * position.
 */
using DG.Tweening;
using UnityEngine;

namespace DeckBuilder {
    public class CardListBackgroundAnimator : MonoBehaviour {
        public RectTransform cardView;
        public float speedInSeconds;

        public Vector3 startAnimPosition;
        public Vector3 endAnimPosition;

        private Vector3 _defPosition;

        private Tweener _currentTween;

        public void SwitchAnimation(bool enable) {
            if (enable) {
                StartAnimation();
            } else {
                StopAnimation();
            }
        }

        public void StartAnimation() {
            _defPosition = cardView.localPosition;
            _currentTween = cardView.DOLocalMove(endAnimPosition, speedInSeconds).SetEase(Ease.InOutBack).OnComplete(ChangeDirection);
        }

        public void StopAnimation() {
            cardView.DOKill();
            // _defPosition is only recorded by StartAnimation, so stopping before any start moves
            // the view to the zero vector.
            cardView.localPosition = _defPosition;
        }

        private void ChangeDirection() {
            // The target is chosen from the current y: above zero it heads to startAnimPosition,
            // otherwise to endAnimPosition. It alternates only if the end position has y above
            // zero and the start position does not.
            if (cardView.localPosition.y > 0) {
                _currentTween = cardView.DOLocalMove(startAnimPosition, speedInSeconds).SetEase(Ease.InOutBack).OnComplete(ChangeDirection);
            } else {
                _currentTween = cardView.DOLocalMove(endAnimPosition, speedInSeconds).SetEase(Ease.InOutBack).OnComplete(ChangeDirection);
            }
        }
    }
}
