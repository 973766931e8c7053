/*
 * Refines the base input state of an object: one without a view card or card data becomes
 * "NotViewable", and a player-hand card that the view controller reports as selected gets
 * ".Selected" appended.
 */
using UnityEngine;

/// <summary>
/// This Script is an InputMode Helper Class
/// </summary>
public class DarkDraftInputMode : QualeniaInputMode
{
	public DarkDraftViewController viewController;

	public override string EvaluateState(GameObject o)
	{
		var state = base.EvaluateState(o);
		
		var viewCard = o.GetComponent<DarkDraftViewCard>();
		if (viewCard == null)
		{
			return "NotViewable";
		}
		if (viewCard.Card == null)
		{
			return "NotViewable";
		}

		if (state == "Player.Hand" && viewController.IsCardSelected(viewCard.Card.StringId))
		{
			return state + ".Selected";
		}

		return state;
	}
}
