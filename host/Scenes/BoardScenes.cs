namespace Host
{
    /// <summary>
    /// The board scenes: the battleboard level, the draft board, the deck builder, the campaign
    /// and the tutorial start.
    /// </summary>
    public static class BoardScenes
    {
        public static void Register()
        {
            BoardPlayScreen.Register();
            BoardDraftScreen.Register();
            BoardDeckBuilderScreen.Register();
            BoardCampaignScreen.Register();
        }
    }
}
