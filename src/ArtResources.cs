/*
 * Lazily created singleton that loads card-face textures by string id through BundleManager and
 * caches them in a dictionary. GetCardFace checks the cache, then the bundle, and stores each hit.
 * A miss is logged and returns null. Misses are not cached, so every later request for a missing
 * id tries the bundle again.
 */
using com.belvaro;
using System.Collections.Generic;
using UnityEngine;

public class ArtResources
{
    private static ArtResources mInstance;
    public static ArtResources Instance
    {
        get
        {
            // The instance is created on the first read of Instance.
            mInstance = mInstance ?? new ArtResources();
            return mInstance;
        }
    }

    private Dictionary<string, Texture2D> _cardFacesCache;
    private ArtResources()
    {
        _cardFacesCache = new Dictionary<string, Texture2D>();
    }

    /// <summary>
    /// Passed as the first argument of BundleManager.LoadAsset, with the card's stringId as the
    /// asset name.
    /// </summary>
    private string _cardFacesPathInResources = "cardsfaces";
    public Texture2D GetCardFace(string stringId)
    {
        Texture2D tex = GetCardFaceFromCache(stringId);
        if (tex != null)
            return tex;

        tex = ReadCardFaceFromResources(stringId);
        if (tex != null)
        {
            // Add cannot meet a duplicate key here, because only non-null textures are stored and
            // the cache lookup just returned null for this id.
            _cardFacesCache.Add(stringId, tex);
            return tex;
        }

        QualeniaLogger.LogWarning("[ArtResources] [GetCardFace] cannot find card by stringId '" + stringId + "'");
        return null;
    }

    private Texture2D GetCardFaceFromCache(string stringId)
    {
        if (_cardFacesCache == null || _cardFacesCache.Count == 0)
            return null;

        if (_cardFacesCache.ContainsKey(stringId))
            return _cardFacesCache[stringId];

        return null;
    }

    private Texture2D ReadCardFaceFromResources(string stringId)
    {
        var p = BundleManager.Instance.LoadAsset<Texture2D>(_cardFacesPathInResources, stringId);
        if (p == null)
        {
            QualeniaLogger.LogWarning("[ArtResources] [ReadCardFaceFromResources] cannot get card by name '" + stringId + "'");
            return null;
        }

        return p;
    }

}
