/*
 * Refreshes a player's counters from each PlayerData snapshot and keeps the previous snapshot to
 * detect healing. When health rises, a heal effect showing the gained amount is queued on the card
 * system's animation controller, followed by a delegate that updates the defence counter, so the
 * new health appears only after the animation. Otherwise, and on the first call, health is shown
 * at once.
 */
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;
using Qualenia;

public class PlayerStatusManager : MonoBehaviour
{
	public TextMeshValueManagerUI offenseCouter;
	public TextMeshValueManagerUI defenceCouter;
	public TextMeshValueManagerUI goldCouter;
	public TextMeshValueManagerUI silverCouter;
	public GameObject goodGold;
	public GameObject evilGold;
	public GameObject sageGold;
	public GameObject wildGold;
	
	private PlayerData _prevData;

	public void UpdateStatusCounters(PlayerData data)
	{
		Battleboard.Instance.Logger.Log($"[PlayerStatusManager] [UpdateStatusCounters] Timer = {Time.realtimeSinceStartup.ToString()} | PlayerData = {data.ToString()}");
		UpdateOffenseCounter(data);
		UpdateGoldCounter(data);
		UpdateSilverCounter(data);
		UpdateAlignmentGoldIcons(data);

		if (_prevData != null)
		{
			if (_prevData.Health < data.Health)
			{
				var healAnim = Battleboard.Instance.effects.healAnim;
				// The effect is cloned from the shared template and removed by SelfDestruct after
				// 5 seconds. Example: health going from 12 to 15 shows "3".
				var effectObject = Instantiate(healAnim.gameObject);
				var autoDestruction = effectObject.AddComponent<SelfDestruct>();
				autoDestruction.selfdestruct_in = 5.0f;
				healAnim = effectObject.GetComponent<QualeniaSeqAnim>();
				healAnim.SetTargetParameter(gameObject);
				healAnim.SetStringValueParameter((data.Health - _prevData.Health).ToString());
				Battleboard.Instance.cardSystem.animController.Add(healAnim.CreateAnim());
				Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() => { UpdateDefenceCounter(data); }));

			}
			else
			{
				UpdateDefenceCounter(data);
			}
		}
		else
		{
			UpdateDefenceCounter(data);
		}

		_prevData = data;
	}

	public void UpdateOffenseCounter(PlayerData data)
	{
		// The offense and silver counters are always hidden, whatever the data.
		offenseCouter.Hide();
	}

	public void UpdateDefenceCounter(PlayerData data)
	{
		defenceCouter.Show(data.Health.ToString());
	}

	public void UpdateGoldCounter(PlayerData data)
	{
		// Gold is shown only when positive, and each alignment icon is toggled by its own gold
		// amount.
		if (data.Gold > 0)
		{
			goldCouter.Show(data.Gold.ToString());
		}
		else
		{
			goldCouter.Hide();
		}
	}

	public void UpdateAlignmentGoldIcons(PlayerData data)
	{
		goodGold.SetActive(data.GoodGold > 0);
		evilGold.SetActive(data.EvilGold > 0);
		sageGold.SetActive(data.SageGold > 0);
		wildGold.SetActive(data.WildGold > 0);
	}

	public void UpdateSilverCounter(PlayerData data)
	{
		silverCouter.Hide();
	}
}
