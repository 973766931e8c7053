/*
 * Builds a one-pixel white sprite on first use and caches it in a static field, creating it again
 * whenever Unity reports the cached object as null.
 */
using UnityEngine;

public static class EmptySprite
{
    private static Sprite instance;
    
    public static Sprite Get()
    {
        if (instance == null)
        {
            instance = OnePixelWhiteSprite();
        }

        return instance;
    }
    
    private static Sprite OnePixelWhiteSprite()
    {

        Texture2D newtex = new Texture2D(1, 1);
        newtex.SetPixel(0, 0, Color.white);
        newtex.Apply();
        return Sprite.Create(newtex, new Rect(0, 0, 1, 1), Vector2.zero);
    }
}
