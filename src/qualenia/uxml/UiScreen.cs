namespace qualenia.uxml {
using UnityEngine;

/// <summary>
/// The old-UI screen a page is shown on, for the browser's popscreen and popandpush: links.
/// </summary>
public class UiScreen : MonoBehaviour {
	public UiNavManager navManager;

	public void PopScreen() {
		navManager.PopScreen();
	}
}
}
