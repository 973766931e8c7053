namespace qualenia.cardsystem
{
    /// <summary>
    /// An input mode of an InputModeBehaviour stack. Activate runs when it becomes the top mode,
    /// Deactivate when another mode covers it or it leaves the stack; Enter is queued when it
    /// becomes the top, Exit when it leaves.
    /// </summary>
    public interface IQualeniaInputMode
    {
        string Name { get; }
        void Activate();
        void Deactivate();
        IQualeniaAnim Enter { get; }
        IQualeniaAnim Exit { get; }
    }
}
