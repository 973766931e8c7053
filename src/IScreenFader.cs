using UnityEngine;

/// <summary>
/// A fader that can be started and reports whether the screen is faded out.
/// </summary>
public interface IScreenFader
{
	bool IsFadedOut {get;}
	void StartFader();
}
