/*
 * Keeps this object next to the first or last element of a scroller, shifted by offset, and can
 * hide it while the scroller has no elements.
 */
using UnityEngine;

public class ScrollerElementPositionManager : MonoBehaviour {

    public QualeniaBaseScroller scroller;
    public Vector3 offset;
    public ScrollerElementSelection elementToUse;
    public bool doNotEnable = false;
    public bool disableIfNoElements = true;

    public void OnScrollerRefresh() {
        // The move is queued on the card system's animation controller rather than done at once.
        Battleboard.Instance.cardSystem.animController.Add(
                new DelegateAnim(() => {
                    UpdatePosition();
                })
            );
    }

    private void UpdatePosition() {

        if (scroller.elements == null || (scroller.elements.Count == 0)) {
            if (disableIfNoElements) {
                gameObject.SetActive(false);
            }
            return;
        }
        if (!doNotEnable) {
            gameObject.SetActive(true);
        }

        // doNotEnable leaves the active state to other code even when elements exist.
        GameObject used = elementToUse == ScrollerElementSelection.first ?
                                                scroller.elements[0] :
                                                scroller.elements[scroller.elements.Count - 1];

        this.transform.localPosition = used.transform.localPosition + offset;
    }
}
