using UnityEngine;

/// <summary>
/// This Script is an InputAssignment Helper Class
/// It Will Assign Which Object Will Receive The Clicked Interface
/// </summary>
public class DarkDraftInputAssignment : QualeniaInputAssignment 
{
	public GameObject glowEffect;
	public GameObject glowEffectAvatar;

	/// <summary>
	/// Gives the glow to a card when a glow prefab is assigned and removes it otherwise.
	/// </summary>
	public override void Assign()
	{
		base.Assign();
		var darkDraftViewCard = target.GetComponent<DarkDraftViewCard>();
		if (darkDraftViewCard != null)
		{
			if (glowEffect != null)
			{
				darkDraftViewCard.HighlightOn(glowEffect);
			}
			else
			{
				darkDraftViewCard.HighlightOff();
			}
			return;
		}
	}
}
