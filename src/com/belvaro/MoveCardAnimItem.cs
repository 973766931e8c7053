namespace com.belvaro
{
    /// <summary>
    /// One card move: the card goes into destScroller at destIdx (-1 is the end).
    /// </summary>
    public class MoveCardAnimItem
    {
        public UnityEngine.GameObject card;
        public QualeniaBaseScroller destScroller;
        public int destIdx = -1;
        public QualeniaCardSystem system;
        public QualeniaScrollerTransition[] transitions;
    }
}
