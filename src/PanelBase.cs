using UnityEngine;

/// <summary>
/// A panel of a screen, shown and hidden at once. Clicks are allowed 0.1 s after it opens.
/// </summary>
public class PanelBase : UIBase
{
    [HideInInspector] public bool panelClickAllowed;

    public void ShowInstantly()
    {
        gameObject.SetActive(true);
        PanelOpened();
    }

    public void HideInstantly()
    {
        panelClickAllowed = false;
        gameObject.SetActive(false);
    }

    public virtual void PanelOpened()
    {
        Invoke("AllowClick", .1f);
    }

    private void AllowClick()
    {
        panelClickAllowed = true;
    }

    public virtual void DoAction(string action)
    {
    }
}
