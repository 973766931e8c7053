/*
 * Fills the profile screen: the stored username is shown at start, then a profile request returns
 * data that is saved on LoginInfo, written into the stats and gem labels, and used to load the
 * avatar and playmat sprites by name from Resources. The other handlers push the avatar, playmat
 * or gem screens, log out back to the lobby, or open the password-reset page in the browser,
 * choosing the dev or live address by build.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using EpicServerCore;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using epicgameserver.epiccardsshared.Profile;

public class ProfileUIController : MonoBehaviour
{
	[SerializeField]
	private Nav2Screen screen;

	[SerializeField]
	private WwwCallPopupV2 wwwPopup;

	[Header("Profile info visual elements")]
	[SerializeField]
	private GameObject contentRoot;

	[SerializeField]
	private TextMeshProUGUI playerName;

	[SerializeField]
	private TextMeshProUGUI playmatName;

	[SerializeField]
	private TextMeshProUGUI gems;

	[SerializeField]
	private Image playerAvatar;
	[SerializeField]
	private Image playmatPreview;

	[Header("User Tournaments Stats")]
	[SerializeField]
	private TextMeshProUGUI constructedLevel;
	[SerializeField]
	private TextMeshProUGUI constructedStreak;

	[SerializeField]
	private TextMeshProUGUI randomLevel;
	[SerializeField]
	private TextMeshProUGUI randomStreak;

	[SerializeField]
	private TextMeshProUGUI draftLevel;
	[SerializeField]
	private TextMeshProUGUI draftStreak;



	[SerializeField]
	private WwwCall profileInfoCall;

	public void Start()
	{
		playerName.text = CommonUtils.FirstLetterToUpper(LoginInfo.Instance.Username);

		LoadTournamentData();
	}

	public void LoadTournamentData()
	{
		WwwRun run = new WwwRun(profileInfoCall.Generate(new Dictionary<string, string>(), null));

		// contentRoot is shown only when a response reaches this callback, so the profile body
		// stays hidden until then.
		Action<JObject> showProfileInfo = delegate(JObject data)
		{
			contentRoot.SetActive(true);

			var item = JsonConvert.DeserializeObject<UserProfile>(data["profile"].ToString());

			LoginInfo.Instance.Profile = item;

			// The stat numbers are appended to the labels' existing text, while the gems and
			// playmat name labels have their text replaced.
			constructedLevel.text += item.ConstructedLevel.ToString();
			constructedStreak.text += item.ConstructedStreak.ToString();

			randomLevel.text += item.RandomLevel.ToString();
			randomStreak.text += item.RandomStreak.ToString();

			draftLevel.text += item.DraftLevel.ToString();
			draftStreak.text += item.DraftStreak.ToString();

			gems.text = item.GemsCount.ToString();

			playmatName.text = CommonUtils.FirstLetterToUpper(item.UserPlaymat);

			// Sprites are looked up by folder plus the name from the profile, e.g. Avatars/
			// followed by UserAvatar; Resources.Load returns null when no such asset exists.
			playerAvatar.sprite = Resources.Load<Sprite>("Avatars/" + item.UserAvatar);

			playmatPreview.sprite = Resources.Load<Sprite>("Playmats/" + item.UserPlaymat);
		};

		wwwPopup.Show(profileInfoCall, run, showProfileInfo, "Loading stats...");
	}

	public void AvatarSelectClick()
	{
		screen.PushScreen("AvatarsScreen");
	}

	public void PlaymatSelectClick()
	{
		screen.PushScreen("PlaymatsScreen");
	}

	public void LogoutClick()
	{
		LoginInfo.Instance.RecordLogout();

		// The logout is recorded before navigation pops screens back to the lobby.
		screen.NavManager.PopUntil("LobbyScreen");
	}

	public void BuyGemsClick()
	{
		screen.PushScreen("BuyGemsScreen");
	}

	public void ChangePasswordClick()
	{
		Application.OpenURL(PlatformSpecificObject.IsDevBuild ? "http://accounts-dev.example/account/forgotpassword" : "http://accounts.example/account/forgotpassword");
	}
}
