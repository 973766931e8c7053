using UnityEngine;

/// <summary>
/// Starts the board from Unity's Start, so Init runs after every Awake in the scene.
/// </summary>
public class DarkDraftBoardStartPoint : MonoBehaviour {

    public DarkDraftBoard darkDraftBoard;

	// Use this for initialization
	void Start () {
        darkDraftBoard.Init();
	}

}
