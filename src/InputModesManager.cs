/*
 * Scene references to each input mode component, so code such as DeclareBlockersInput can reach a
 * specific mode through Battleboard.Instance.inputModes.
 */
using UnityEngine;
using EpicServerCore;

public class InputModesManager : MonoBehaviour
{
    public QualeniaInputMode nullInputMode;
    public QualeniaInputMode nullInputOppMode;
    public StandardInput standardInputMode;
    public DeclareAttakersInput declareAttakersInput;
    public DeclareBlockersInput declareBlockersInput;
    /// <summary>
    /// Two fields share this type: one selects effect targets and the other discard targets.
    /// </summary>
    public SelectTargetForEffectInput selectTargetForEffectInput;
    public SelectTargetForEffectInput selectTargetForDiscardInput;

    public AssignDamageInput assignDamageInput;
    public AssignDamageEventInput assignDamageEventInput;

    public QualeniaInputMode choiceEffectInput;
    public QualeniaInputMode viewInputMode;
    public WinInputMode winInputMode;
    public AIDebugInput aiDebugInputMode;
}
