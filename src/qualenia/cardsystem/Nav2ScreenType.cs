namespace qualenia.cardsystem {

    /// <summary>
    /// A screen is loaded over the one below it; a level replaces every loaded scene.
    /// </summary>
    public enum Nav2ScreenType {
        Screen,
        Level
    }
}
