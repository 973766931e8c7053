namespace Host
{
    /// <summary>
    /// Registers, for each scene name the code loads, what its root objects hold.
    /// </summary>
    public static class SceneCatalog
    {
        public const string FirstScene = "LobbyScreen";

        public static void RegisterAll()
        {
            MenuScenes.Register();
            BoardScenes.Register();
        }
    }
}
