/*
 * Shows the logged-in player's avatar and gem count on a button, and hides the button when there
 * is no logged-in player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerAvatarButton : MonoBehaviour {

    [SerializeField]
    Image image;

    [SerializeField]
    TextMeshProUGUI gemsCount;

	// Use this for initialization
	void Start () {
        if (LoginInfo.Instance == null || !LoginInfo.Instance.IsLoggedIn){
            gameObject.SetActive(false);
            return;
        }
        Texture2D avatarTexture = Resources.Load<Texture2D>("Avatars/" + LoginInfo.Instance.Profile.UserAvatar);
        // The sprite is cut from a fixed 512 by 512 region at the texture's origin, with its pivot
        // centred.
        image.sprite = Sprite.Create(avatarTexture, new Rect(0, 0, 512, 512), new Vector2(0.5f, 0.5f));
        gemsCount.text = LoginInfo.Instance.Profile.GemsCount.ToString();
	}
}
