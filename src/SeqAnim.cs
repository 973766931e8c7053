/// <summary>
/// How the parts of a QualeniaSeqAnim play.
/// </summary>
public class SeqAnim
{
    public enum Mode
    {
        Sequential,
        Parallel
    }
}
