// Stand-in for the ad service that feeds the lobby's banner, written from AdScriptHandler's
// callbacks: it gets the current ads from the game server (ads/list at the client's ServerUrl),
// hands each to FilterAds and ShowAd in turn, HideAd between them, and reports a click on the
// banner to HandleCustomAd. It needs the game's AdData and AdScriptHandler, so it is built with
// the host (host/Host.csproj), not with the engine stand-in.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AdService : MonoBehaviour
{
    public AdScriptHandler handler;
    public float ShowTime = 8f;

    private readonly List<AdData> _ads = new List<AdData>();
    private AdData _current;

    private IEnumerator Start()
    {
        var www = new WWW(WwwCallSettings.ServerUrl + "ads/list");
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("[AdService] No ads: " + www.error);
            yield break;
        }
        foreach (var ad in JObject.Parse(www.text)["ads"])
        {
            _ads.Add(new AdData { url = (string)ad["url"], title = (string)ad["title"], description = (string)ad["description"], image = Resources.Load<Texture2D>((string)ad["image"]) });
        }
        for (var i = 0; _ads.Count > 0; i = (i + 1) % _ads.Count)
        {
            _current = _ads[i];
            handler.FilterAds(_current);
            handler.ShowAd(_current);
            if (_ads.Count == 1)
            {
                yield break;
            }
            yield return new WaitForSeconds(ShowTime);
            handler.HideAd();
            _current = null;
            yield return new WaitForSeconds(handler.FadeOutTime);
        }
    }

    /// <summary>
    /// The banner's button: the ad on show is handed to the game.
    /// </summary>
    public void Click()
    {
        if (_current != null)
        {
            handler.HandleCustomAd(_current);
        }
    }
}
