/*
 * Applies a target's visuals after the base assignment. A card target gets its highlight set from
 * glowEffect, or cleared, and its zoom button shown or hidden. A player target is highlighted with
 * glowEffectAvatar when glowEffect is set.
 */
using UnityEngine;

public class EPICInputAssignment : QualeniaInputAssignment
{
    public GameObject glowEffect;
    public GameObject glowEffectAvatar;
    public bool showZoomButton;

    public override void Assign()
    {
        base.Assign();

        var viewCard = target.GetComponent<ViewCard>();
        if (viewCard != null)
        {
            if (glowEffect != null)
            {
                viewCard.HighlightOn(glowEffect);
            }
            else
            {
                viewCard.HighlightOff();
            }

            viewCard.SetZoomButtonaActive(showZoomButton);
            // Card targets return here, so the player branch runs only for objects without a
            // ViewCard.
            return;
        }

        var viewPlayer = target.GetComponent<ViewPlayer>();
        if (viewPlayer != null)
        {
            if (glowEffect != null)
            {
                viewPlayer.HighlightOn(glowEffectAvatar);
            }
            else
            {
                viewPlayer.HighlightOff();
            }
            return;
        }
    }
}
