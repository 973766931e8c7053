using UnityEngine;

/// <summary>
/// Starts the campaign in Start, so Awake has already set CampaignController.Instance.
/// </summary>
public class CampaignStartPoint : MonoBehaviour {

    // Use this for initialization
	void Start ()
	{
	    CampaignController.Instance.Init();
	}

}
