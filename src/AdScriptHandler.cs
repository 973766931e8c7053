/*
 * Shows and hides an ad panel by fading a CanvasGroup with DOTween, and sends ads whose url starts
 * with "#" to in-app screens. ShowAd lays out either a text ad over a default background or an
 * image-only ad built from the ad's texture, then fades the panel in. HideAd fades it out.
 * HandleCustomAd maps "#tournaments" to the Tournaments screen and routes through login first when
 * the user is logged out.
 */
using com.belvaro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

public class AdScriptHandler : MonoBehaviour
{
    public CanvasGroup adHolder;
    public Image adImage;
    public TMPro.TextMeshProUGUI title;
    public TMPro.TextMeshProUGUI description;

    public Sprite defaultBackground;

    public Nav2Screen screen;

    public float FadeInTime = 0.3f;
    public float FadeOutTime = 0.3f;

    private void Awake()
    {

    }

    public void ShowAd(AdData ad)
    {
        // With no image, the ad's title and description appear over the default background, which
        // is stretched to fill. With an image, the text is cleared so only the picture shows.
        if (ad.image == null)
        {
            title.text = ad.title;
            description.text = ad.description;
            adImage.sprite = defaultBackground;
            adImage.preserveAspect = false;
        }
        else
        {
            title.text = string.Empty;
            description.text = string.Empty;
            Texture2D texture = ad.image;
            // The new sprite covers the whole texture with its pivot at the center. preserveAspect
            // keeps the picture from being stretched.
            adImage.sprite = Sprite.Create(texture, new Rect(0, 0, ad.image.width, ad.image.height), new Vector2(0.5f, 0.5f));
            adImage.preserveAspect = true;
        }
        // Interactable is set before the fade starts, so the panel takes clicks during fade-in.
        // HideAd clears it first, so clicks stop as soon as fading out begins.
        adHolder.interactable = true;
        adHolder.DOFade(1, FadeInTime);
    }
    public void HideAd()
    {
        adHolder.interactable = false;
        adHolder.DOFade(0, FadeOutTime);
    }

    public void FilterAds(AdData ad)
    {
        QualeniaLogger.Log("[AdScriptHandler] [FilterAds] url = " + ad.url);
        if (ad.url.StartsWith("#"))
        {
        }
    }

    public void HandleCustomAd(AdData ad)
    {
        QualeniaLogger.Log("[AdScriptHandler] [HandleCustomAd] url = " + ad.url);
        if (ad.url.StartsWith("#"))
        {
            // Substring(1) drops the leading "#", so "#tournaments" matches "tournaments". Any
            // other value does nothing.
            switch (ad.url.Substring(1))
            {
                case "tournaments":
                    // Logged-out users are sent to LoginV2.Login, and the same screen push is
                    // passed to it as the callback.
                    if (LoginInfo.Instance.IsLoggedIn)
                        screen.NavManager.PushScreen("Tournaments");
                    else
                        LoginV2.Login(screen, (s) => { screen.NavManager.PushScreen("Tournaments"); });
                    break;
                default:
                    break;
            }
        }
    }

}
