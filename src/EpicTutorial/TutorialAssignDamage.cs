namespace EpicTutorial
{
    /// <summary>
    /// A damage assignment a tutorial step expects: amount from the source card to the target card
    /// (card string ids).
    /// </summary>
    [System.Serializable]
    public class TutorialAssignDamage
    {
        public string sourceCard;
        public string targetCard;
        public int assignedDamage;
    }
}
