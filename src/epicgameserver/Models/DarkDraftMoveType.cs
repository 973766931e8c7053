namespace epicgameserver.Models
{
    /// <summary>
    /// A draft move either receives cards from the pool or sends chosen cards on.
    /// </summary>
    public enum DarkDraftMoveType
    {
        receive,
        send
    }
}
