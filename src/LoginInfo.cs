/*
 * Keeps the signed-in user's name, id, token and dev flag in saved preferences and reaches the
 * rest of the app through a scene singleton. RecordLogin and RecordLogout rewrite those
 * preferences, refresh telemetry, register or unregister every PushClient in the scene and raise
 * OnLogin or OnLogout. The user's profile is cached in memory and read from, or written to, its
 * own preference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using epicgameserver.epiccardsshared.Profile;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Qualenia.Object;
using com.belvaro;

public class LoginInfo : MonoBehaviour
{
    public event Action OnLogin;
    public event Action OnLogout;
    private static LoginInfo mInstance;

    private PrefString mUsername = new PrefString("login_info.username", true);
    private PrefString mUserToken = new PrefString("login_info.usertoken", true);
    private PrefString mUserId = new PrefString("login_info.userid", true);
    readonly PrefBool mIsDev = new PrefBool("login_info.isdev", true, false);
    PrefString mUserProfilePref = new UserPrefString("profile", true);
    UserProfile mUserProfile;

    private PurchaseRepository purchaseRepository;
    
    /// <summary>
    /// Finds the first LoginInfo in the scene on first use and caches it; if none exists it returns
    /// null and searches again on the next call.
    /// </summary>
    public static LoginInfo Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<LoginInfo>();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Depends on Awake having created the repository.
    /// </summary>
    public bool Purchased => purchaseRepository.IsPurchased();

    public void Awake()
    {
        purchaseRepository = new PurchaseRepository();
        UpdateTelemetry();
    }

    public IEnumerator Start()
    {
        // After a 0.1 s delay, a session restored from saved preferences registers push clients,
        // as a fresh login does in RecordLogin.
        yield return new WaitForSeconds(0.1f);
        if(IsLoggedIn)
        {
            foreach(var push in FindObjectsOfType<PushClient>())
            {
                push.LogIn();
            }
        }
    }

	public void RecordLogin(string username, string usertoken, string userid)
	{
        mUsername.StringValue = username;
        mUserId.StringValue = userid;
        mUserToken.StringValue = usertoken;
        PlayerPrefs.Save();
        
        // Recreated after the new credentials are stored; RecordLogout sets it to null, so Profile
        // works again only after this runs.
        mUserProfilePref = new UserPrefString("profile", true);

		UpdateTelemetry();
		foreach(var push in FindObjectsOfType<PushClient>())
		{
			push.LogIn();
		}

		if(OnLogin != null)
		{
			OnLogin();
		}
	}
	public void RecordLogout()
	{
        // OnLogout and the push clients' unregistering run before the credentials are cleared, so
        // they can still read Username and UserToken.
        if(OnLogout != null)
        {
            OnLogout();
        }
        foreach (var push in FindObjectsOfType<PushClient>())
        {
            push.LogOut();
        }
        mUsername.StringValue = null;
        mUserId.StringValue = null;
        mUserToken.StringValue = null;
        mIsDev.Value = false;
        mUserProfilePref = null;
        mUserProfile = null;
        PlayerPrefs.Save();
        UpdateTelemetry();
    }
	/// <summary>
	/// Any non-null token, even a JSON false value, marks the user as dev; only a null token clears
	/// the flag.
	/// </summary>
	public void RecordAccess(JToken isDev)
	{
		if(isDev == null)
		{
			mIsDev.Value = false;
		}
		else
		{
			mIsDev.Value = true;
		}
	}

	public bool IsLoggedIn
	{
		get
        {
            return mUserToken.HasKey;
        }
	}
    public bool IsDev { 
        get { return mIsDev.Value; }
    }
	public string Username
	{
		get
        {
            return mUsername.StringValue;
        }
	}
	public int UserId
	{
		get
        {
            // Throws unless a numeric id is stored, so read it only while logged in.
            return int.Parse(mUserId.StringValue);
        }
	}
	public string UserToken
	{
		get
        {
            return mUserToken.StringValue;
        }
	}
                
    public UserProfile Profile
    {
        // Returns the cached profile; otherwise a default avatar and playmat when nothing is
        // stored, or else the stored JSON. Whichever result is produced is cached.
        get
        {
            if(mUserProfile != null)
            {
                return mUserProfile;
            }
            if(string.IsNullOrEmpty(mUserProfilePref.StringValue))
            {
                mUserProfile = new UserProfile() { UserAvatar = "MurderousNecromancer", UserPlaymat = "good1" };
                return mUserProfile;
            }
            mUserProfile = mUserProfilePref.StringValue.DeSerializeJson<UserProfile>();
            
            return mUserProfile;
        }
        set
        {
            var temp = value;
            
            if (string.IsNullOrEmpty(temp.UserAvatar))
            {
                temp.UserAvatar = "MurderousNecromancer";
            }
            if (string.IsNullOrEmpty(temp.UserPlaymat))
            {
                temp.UserPlaymat = "good1";
            }
            // Only the last path segment is kept, so "avatars/dark/Knight" becomes "Knight", the
            // same trimming OnlineGameItem applies to server avatars.
            var newV = temp.UserAvatar.Split('/');
            if (newV.Length > 0)
                temp.UserAvatar = newV[newV.Length - 1];
            newV = temp.UserPlaymat.Split('/');
            if (newV.Length > 0)
                temp.UserPlaymat = newV[newV.Length - 1];
            mUserProfilePref.StringValue = temp.SerializeJson();
            mUserProfile = temp;
        }
    }

    void UpdateTelemetry()
    {
        if(mUsername == null)
        {
            return;
        }

        Telemetry.Instance.SetProp("userid", mUsername.StringValue);
    }
}
