using com.belvaro;

/// <summary>
/// A text animation shown over the board (e.g. "Round 2"); its target is the text object.
/// </summary>
public class CardTextAnimation : QualeniaAnim
{
}
