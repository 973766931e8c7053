/*
 * Input mode whose activation only calls the base input mode.
 */
using UnityEngine;

public class WinInputMode : QualeniaInputMode
{
    private bool IsCampaign;

    public override void Activate()
    {
        base.Activate();
    }
}
