using UnityEngine;
using DG.Tweening;

using com.belvaro;


/// <summary>
/// Moves the main camera above a target and straightens the target, restoring both on zoom out.
/// </summary>
public class ZoomCameraHandler: MonoBehaviour {
	
	[Range(0.0f,1.0f)]
	public float zoomPct=0.8f;
	public QualeniaAnimHelper animController;
	public GameObject target;
	public float timing;
	public Vector3 cameraDelta;
	public Vector3 targetDelta;
	public QualeniaSound clip;
	private bool mZoomedIn = false;
	
	[System.NonSerialized]
	private TransformStruct oldTargetPos;
	[System.NonSerialized]
	private Tween mTargetTween;
	
	[System.NonSerialized]
	private TransformStruct originalCameraPos;
	
	void Start() {
		originalCameraPos = new TransformStruct(Camera.main.transform);
	}
	
	void KillTargetTween() {
		if (mTargetTween!=null)
			mTargetTween.Kill();
		mTargetTween = null;
	}
	
	void SaveTargetPos() {
		oldTargetPos = TransformAnim.GetDestination(target);
	}
	
	void InternalZoom() {
		// The target is placed at its destination only long enough to read its bounds, then put
		// back, so the tween starts from where it is.
		TransformStruct tmpDestination = oldTargetPos.Translate(targetDelta);
		tmpDestination.rotation = Quaternion.Euler(Vector3.zero);
		TransformStruct startPos = new TransformStruct(target.transform);
		tmpDestination.SetTransform(target.transform);
		Bounds bounds = target.GetComponent<Renderer>().bounds;
		startPos.SetTransform(target.transform);
		float objectSize = bounds.size.z;
		Vector3 up=Vector3.up;
		Camera mainCamera = Camera.main;
		// Distance at which the object's depth fills zoomPct of the view height; for example a
		// depth of 2, zoomPct 0.8 and a 60 degree field of view give 2.5 / 0.577, about 4.33.
		float distance = (objectSize / zoomPct * 0.5f) / Mathf.Tan(mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		Vector3 travel = up * distance;
		TransformStruct destination = tmpDestination.Translate(travel).Translate(cameraDelta * distance);
		// Turned 90 degrees about X so that the camera looks straight down on the target.
		destination.rotation = Quaternion.Euler(Vector3.right*90f);
		destination.Tween(Camera.main.transform, timing);
		KillTargetTween();
		//  This animation will persist until cleared by transform modification or
		//  explicit restore.
		mTargetTween = tmpDestination.Tween(target.transform, timing);
	}
	
	/// <summary>
	/// Without a saved position, the next rezoom or zoom out leaves the target where it is.
	/// </summary>
	public void ReleaseTargetPos() {
		oldTargetPos = null;
	}
	
	/// <summary>
	/// Returns the old target to its saved position before the new one is saved and zoomed.
	/// </summary>
	public void Rezoom(GameObject newt) {
		if (oldTargetPos!=null) { // in case we are in the middle of an animation
			oldTargetPos.SetTransform(target.transform);
			//  Recall we got the oldTargetPos from the original Destination --
			//  i.e. are returning target to its un-animated location.
		}
		target = newt;
		SaveTargetPos();
		InternalZoom();
	}

	public void ZoomTarget(GameObject g) {
		if (mZoomedIn)
			Rezoom(g);
		else {
			target = g;
			Zoom();
		}
	}
	
	public void Zoom() {
		if (target==null)
			return;
		if (clip!=null)
			AudioSource.PlayClipAtPoint(clip.clip, Camera.main.transform.position);
		SaveTargetPos();
		mZoomedIn = true;
		InternalZoom();
	}

	public void ZoomOut() {
		if (target==null || !mZoomedIn)
			return;
		originalCameraPos.Tween(Camera.main.transform, timing);
		KillTargetTween();
		//  Recall we got the oldTargetPos from the original Destination --
		//  i.e. are returning target to its un-animated location.
		if (oldTargetPos!=null) // in case we are in the middle of an animation
			oldTargetPos.SetTransform(target.transform);
		target = null;
		mZoomedIn = false;
	}
}
