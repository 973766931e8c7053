using UnityEngine;

//we need this manager for simple entering in Unity editor
public class CampaignPanelsManager : MonoBehaviour
{
    /// <summary>
    /// Holds panel references so they can be set in the Unity editor.
    /// </summary>
    public CutscenePanel cutscenePanel;
    public EncounterResultPanel encounterResultPanel;

}
