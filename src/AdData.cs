using UnityEngine;

/// <summary>
/// A banner: its picture, or a title and description on the default background, and the link it
/// opens ("#tournaments" names a screen of the game).
/// </summary>
public class AdData
{
    public string url;
    public Texture2D image;
    public string title;
    public string description;
}
