/*
 * Store panel whose DoAction only logs a fixed message, ignoring its argument.
 */
using com.belvaro;
using UnityEngine;

public class StorePanel : PanelBase
{
    public StorePanel()
    {
    }

    public void Show()
    {
    }

    public override void DoAction(string a)
    {
        QualeniaLogger.Log("DoAction");
    }

    private Texture GetTexture(string name)
    {
        // Resources.Load returns null when no texture exists at this path.
        return Resources.Load<Texture>(string.Format("CampaignsArt/CutsceneBackgrounds/{0}", name));
    }
}
