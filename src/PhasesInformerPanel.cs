/*
 * Shows whose turn it is and which stage of the turn the game is in. On each phase change, both
 * turn markers are switched off and the current player's marker is lit. Every phase icon is then
 * dimmed, and the one icon whose group contains the new phase is lit. Several game phases share an
 * icon: event steps of either player, and damage assignment with damage resolution. A phase
 * outside these groups leaves every icon dim and logs a warning.
 */
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;

public class PhasesInformerPanel : PanelBase
{
    public Image oppTurnInformer;
    public Image meTurnInformer;

    public Sprite turnInformerOn;
    public Sprite turnInformerOff;

    public PhaseInformerIconManager mainPhase;
    public PhaseInformerIconManager attackEventsPhase;
    public PhaseInformerIconManager blockPhase;
    public PhaseInformerIconManager blockEventsPhase;
    public PhaseInformerIconManager assignDamagePhase;
    public PhaseInformerIconManager endPhase;

    public void OnPhaseChange(PhaseInfo phaseInfo)
    {
        // Resetting both markers first leaves exactly one lit after the check below.
        SetTurnStatus(oppTurnInformer, false);
        SetTurnStatus(meTurnInformer, false);
        bool isTurn = phaseInfo.CurrentPlayerId == Battleboard.Instance.myPlayer.Player.Id;
        if (isTurn) {
            SetTurnStatus(meTurnInformer, true);
        } else {
            SetTurnStatus(oppTurnInformer, true);
        }

        // Dimming every icon before the switch means at most one icon is lit afterward.
        DisableAll();

        switch (phaseInfo.Phase)
        {
            case GamePhaseEnum.Cur_MainPhase:
                mainPhase.Enable();
                break;
            case GamePhaseEnum.Attack_Cur_Events:
            case GamePhaseEnum.Attack_Opp_Events:
                attackEventsPhase.Enable();
                break;
            case GamePhaseEnum.Block:
                blockPhase.Enable();
                break;
            case GamePhaseEnum.Block_Cur_Events:
            case GamePhaseEnum.Block_Opp_Events:
                blockEventsPhase.Enable();
                break;
            case GamePhaseEnum.Assign_Damage_Cur:
            case GamePhaseEnum.Assign_Damage_Opp:
            case GamePhaseEnum.Deal_Damage_ResolveEffects:
                assignDamagePhase.Enable();
                break;
            // Only the opponent end phase lights the end icon.
            case GamePhaseEnum.Opp_EndPhase:
                endPhase.Enable();
                break;
            default:
                com.belvaro.QualeniaLogger.LogWarning("[PhasesInformerPanel] [OnPhaseChange] phase '" + phaseInfo.Phase + "' is not handled");
                break;
        }
    }

    private void SetTurnStatus(Image img, bool status) {
        if (status) {
            img.sprite = turnInformerOn;
        } else {
            img.sprite = turnInformerOff;
        }

    }

    private void DisableAll()
    {
        mainPhase.Disable();
        attackEventsPhase.Disable();
        blockPhase.Disable();
        blockEventsPhase.Disable();
        assignDamagePhase.Disable();
        endPhase.Disable();
    }
}
