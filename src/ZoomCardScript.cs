/*
 * Runs card zoom as an input mode. A ZoomTarget overload records the target and what to scroll
 * through (a scroller, a list, or only that card), then pushes the mode. Activate and Deactivate
 * pass the zoom in and out to the ZoomCameraHandler on the same GameObject. While zoomed,
 * ScrollCard moves along the list and re-zooms. When the next card is outside a scroller's view,
 * it scrolls first and hands the zoom to the scroller's animation controller. A set scroller takes
 * precedence over elements.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public class ZoomCardScript : QualeniaInputMode {
	
	public QualeniaBaseScroller scroller;
	public IList<GameObject> elements;
	
	public GameObject target;
	
	[System.Serializable]
	public class TargetEvent : UnityEngine.Events.UnityEvent<GameObject> {}
	
	public TargetEvent OnActivatedTarget;

	/// <summary>
	/// The list holds only t, so ScrollCard does nothing and CanScroll is false: index 0 plus or
	/// minus 1 is out of range.
	/// </summary>
	public void ZoomTarget(GameObject t) {
		target = t;
		scroller = null;
		elements = new List<GameObject>();
		elements.Add(t);
		Zoom();
	}
	
	public void ZoomTarget(GameObject t, QualeniaBaseScroller scroll) {
		target = t;
		scroller = scroll;
		elements = null;
		Zoom();
	}
	
	public void ZoomTarget(GameObject t, IList<GameObject> items) {
		target = t;
		scroller = null;
		elements = items;
		Zoom();
	}

	/// <summary>
	/// Zoom only pushes the input mode; the camera zoom itself is started in Activate.
	/// </summary>
	public void Zoom() {
		if (target==null)
			return;
		PushInputMode();
	}
	
	public override void Activate() {
		base.Activate();
		GetComponent<ZoomCameraHandler>().ZoomTarget(target);
		OnActivatedTarget.Invoke(target);
	}
	
	public override void Deactivate() {
		base.Deactivate();
		GetComponent<ZoomCameraHandler>().ZoomOut();
		// Clearing target makes a later ZoomOut or Zoom return early until a new target is set.
		target = null;
	}
	
	public void ZoomOut() {
		if (target==null)
			return;
		PopInputMode();
	}
	
	/// <summary>
	/// Changes the card without pushing the mode again; the camera handler rezooms because it is
	/// already zoomed in.
	/// </summary>
	public void Rezoom(GameObject t) {
		target = t;
		GetComponent<ZoomCameraHandler>().ZoomTarget(target);
		OnActivatedTarget.Invoke(target);
	}

	IList<GameObject> GetCardList(out QualeniaBaseScroller outscroller) {
		outscroller = scroller;
		return (scroller!=null) ? scroller.elements : elements;
	}

	public void ScrollCard(int delta) {
		QualeniaBaseScroller scroll;
		IList<GameObject> cards = GetCardList(out scroll);
		int index = cards.IndexOf(target) + delta;
		// Moves past either end do nothing. For example, delta -1 from index 0 gives -1 and
		// returns.
		if (index<0 || index>=cards.Count)
			return;
		if (scroll!=null && !scroll.IsInView(index, true)) {
			// Releasing the saved position keeps the camera handler from snapping the old card
			// back, since the scroll is now moving it.
			GetComponent<ZoomCameraHandler>().ReleaseTargetPos();
			scroll.SafeScrollBy(delta);
			target = cards[index];
			OnActivatedTarget.Invoke(target);
			// OnActivatedTarget fires at once, but the camera zoom is handed to the scroller's
			// animation controller as a DelegateAnim instead of running here.
			scroll.animController.Add(new DelegateAnim(
				()=>{GetComponent<ZoomCameraHandler>().ZoomTarget(target);}));
		} else {
			Rezoom(cards[index]);
		}
	}

	public void ScrollNext() {
		ScrollCard(1);
	}
	
	public void ScrollPrev() {
		ScrollCard(-1);
	}
	
	public bool CanScroll(int delta) {
		QualeniaBaseScroller scroll;
		IList<GameObject> cards = GetCardList(out scroll);
		int index = cards.IndexOf(target);
		int theindex = index + delta;
		if (theindex<0 || theindex>=cards.Count)
			return false;
		// For an off-screen card, the scroller decides: forward moves need IsScrollableUp and
		// backward moves need IsScrollableDown. Delta 0 falls through to true.
		if (scroll!=null && !scroll.IsInView(theindex, true)) {
			if (delta>0)
				return scroll.IsScrollableUp;
			else if (delta<0)
				return scroll.IsScrollableDown;
		}
		return true;
	}
}
