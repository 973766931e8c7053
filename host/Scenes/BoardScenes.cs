namespace Host
{
    public static class BoardScenes
    {
        public static void Register()
        {
        }
    }
}
