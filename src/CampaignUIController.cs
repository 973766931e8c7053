/*
 * Gives scene-wide access to the campaign UI and its panels, and loads cutscene textures from the
 * "campaigncutsceneart" bundle.
 */
using UnityEngine;

public class CampaignUIController : BaseUIController
{

    private static CampaignUIController _instance;
    public CampaignPanelsManager panels;

    public static CampaignUIController Instance
    {
        get
        {
            if (_instance == null)
            {
                // Searches the scene on first use and caches the result; if none is found, it
                // searches again on the next call.
                _instance = FindObjectOfType<CampaignUIController>();
            }

            return _instance;
        }
    }


    public Texture GetCutSceneTexture(string name)
    {
        return BundleManager.Instance.LoadAsset<Texture>("campaigncutsceneart", name);
    }

}
