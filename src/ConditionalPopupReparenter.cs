/*
 * Moves a popup between anchor rects named by condition strings. Reparent finds the item with a
 * matching condition, puts the rect under it, copies its pivot and zeroes the local position; an
 * unmatched condition changes nothing. Switch moves to the item after the current parent and wraps
 * from the last item to the first.
 */
using System.Linq;
using UnityEngine;
using com.belvaro;

public class ConditionalPopupReparenter : MonoBehaviour
{
	[System.Serializable]
	public class ReparenterItem 
	{
		public string condition;
		public RectTransform rect;
	}
	
	[SerializeField]
	private RectTransform target;
	[SerializeField]
	private ReparenterItem[] items;
	
	public void Reparent(RectTransform o, string c)
	{
		foreach (var item in items)
		{
			if (item.condition == c)
			{
				QualeniaLogger.Log("Reparenting " + o.name + " to " + c);
				o.SetParent(item.rect, false);
				o.pivot = item.rect.pivot;
				o.transform.localPosition = Vector3.zero;
				return;
			}
		}
	}

	public void Reparent(string c)
	{
		if (target == null)
		{
			target = gameObject.GetComponent<RectTransform>();
		}
		Reparent(target, c);
	}

	public void Switch()
	{
		// Example: with three items and the target under item 2, (2+1) % 3 moves it to item 0. If
		// the parent matches no item, nothing happens.
		for (int i = 0; i < items.Length; i++)
		{
			if (target.transform.parent.gameObject == items[i].rect.gameObject)
			{
				Reparent(items[(i+1) % items.Length].condition);
				return;
			}
		}
	}

	/// <summary>
	/// Gives the condition of the item the target currently sits under, or null when its parent
	/// matches no item.
	/// </summary>
	public string CurrentCondition
	{
		get
		{
			var i = target.transform.parent;
			var res = items.FirstOrDefault(c => c.rect == i.transform);
			return res != null ? res.condition : null;
		}
	}
}
