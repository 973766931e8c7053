using UnityEngine;

using Com.BelvaRo;

/// <summary>
/// Has no members.
/// </summary>
public class ZoomScrollButton : MonoBehaviour {
}
