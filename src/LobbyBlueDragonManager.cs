/*
 * Produces a recurring lightning flash. After a random delay it moves startPoint and endPoint,
 * fades the line's alpha up to 0.6 and back down in a coroutine, then schedules the next flash
 * with Invoke.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class LobbyBlueDragonManager : MonoBehaviour {

	public Vector3 lightningStartPoint = new Vector3 ();
	public float startTimeMulty = 1f;
	public float sizeMulty = 1f;
	public LineRenderer line;
	public GameObject startPoint;
	public GameObject endPoint;

	// Use this for initialization
	void Start () {
		line.startColor = new Color (1f, 1f, 1f, 0f);
		line.endColor = new Color (1f, 1f, 1f, 0f);

		Invoke ("EnableLightning", Random.Range(0.9f * startTimeMulty, 3.8f * startTimeMulty));
	}

	private void EnableLightning () {
		UpdatePoints ();
		// If the object is inactive, no coroutine starts, and because only the coroutine's end
		// schedules the next call, the flashes stop.
		if (gameObject.activeInHierarchy) {
			StartCoroutine (UpdateAlpha ());
		}
	}

	IEnumerator UpdateAlpha () {
		line.startColor = new Color (1f, 1f, 1f, 0f);
		line.endColor = new Color (1f, 1f, 1f, 0f);
		while (line.startColor.a < 0.6f) {
			yield return new WaitForEndOfFrame ();
			Color temp = line.startColor;
			// Alpha changes at 5 / sizeMulty per second, so the rise to 0.6 takes about 0.12 s
			// with sizeMulty 1 and about 0.24 s with sizeMulty 2.
			temp.a += Time.deltaTime * 5f / sizeMulty;
			line.startColor = temp;
			line.endColor = temp;
		}

		while (line.startColor.a > 0f) {
			yield return new WaitForEndOfFrame ();
			Color temp = line.startColor;
			temp.a -= Time.deltaTime * 5f / sizeMulty;
			line.startColor = temp;
			line.endColor = temp;
		}
		Invoke ("EnableLightning", Random.Range(1.9f * startTimeMulty, 3.8f * startTimeMulty));
	}

	private void UpdatePoints () {
		Vector3 temp = new Vector3 (lightningStartPoint.x + Random.Range (-100, 0), lightningStartPoint.y + Random.Range (-100, 100), lightningStartPoint.z);
		startPoint.transform.localPosition = temp;
		// Retries until the points are at least 600 units apart. That distance is reachable only
		// when sizeMulty exceeds about 0.42, because the farthest offset is (-1000, -1000) ×
		// sizeMulty, about 1414 × sizeMulty.
		do {
			endPoint.transform.localPosition = new Vector3 (temp.x + Random.Range(-1000f * sizeMulty, 800f * sizeMulty), temp.y + Random.Range (-1000f * sizeMulty, 100f * sizeMulty), temp.z);
		} while (((startPoint.transform.localPosition) - (endPoint.transform.localPosition)).magnitude < 600f);
	}
}
