/*
 * Applies a phase to an input mode. It writes the phase name into the mode's activer condition
 * when present, then pushes a freshly initialized StandardInput if the mode's object has one, or
 * otherwise sets the mode directly. IsApplicable matches by GameObject name.
 */
using UnityEngine;
using EpicServerCore;

public class TurnPhaseManager : MonoBehaviour
{
	public QualeniaInputMode inputMode;

	public bool IsApplicable(string phaseActionName)
	{
		return gameObject.name == phaseActionName;
	}

	public void Apply(PhaseInfo phaseInfo)
	{
		if (inputMode.activer != null)
		{
			inputMode.activer.condition = phaseInfo.Phase.ToString();
		}
		var si = inputMode.gameObject.GetComponent<StandardInput>();
		if (si != null)
		{
			Battleboard.Instance.cardSystem.PushInputMode(() => si.Initialize(Battleboard.Instance.cardSystem, null), nameof(StandardInput));
		}
		else
		{
			Battleboard.Instance.cardSystem.SetInputMode(inputMode);
		}
	}
}
