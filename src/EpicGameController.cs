/*
 * Scene singleton holding the player's display settings, backed by PlayerPrefs: frame rate, card
 * stacking and animation speed. It also converts icon tokens in card text into TextMeshPro sprite
 * tags. The settings properties read PlayerPrefs once, writing the default first if the key is
 * missing, cache the value, and write through and save on every set.
 */
using System;
using System.Text;
using UnityEngine;

public class EpicGameController : SingletonAsComponent<EpicGameController>
{
    public int onlineGameMovesDebug;

    public static EpicGameController Instance
    {
        get { return (EpicGameController)SingletonAsComponent<EpicGameController>._Instance; }
        set { SingletonAsComponent<EpicGameController>._Instance = value; }
    }

    /// <summary>
    /// With the default -1, the stored rate is used, or 30 when none is stored. Any other value
    /// applies as given without being saved; SaveFrameRate stores it. vSync is turned off because
    /// targetFrameRate is ignored while it is on.
    /// </summary>
    public static void SetFrameRate(int fr = -1)
    {
        if (fr == -1 && PlayerPrefs.HasKey("Settings.FrameRate"))
            fr = PlayerPrefs.GetInt("Settings.FrameRate");

        if (fr == -1 && !PlayerPrefs.HasKey("Settings.FrameRate"))
            fr = 30;

        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = fr;
    }

    public static void SaveFrameRate(int fr)
    {
        PlayerPrefs.SetInt("Settings.FrameRate", fr);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// -1 means not yet read. The first get stores the default 1 when the key is absent.
    /// </summary>
    int _stackCards = -1;
    public int StackCards
    {
        get
        {
            if (_stackCards == -1)
            {
                if (!PlayerPrefs.HasKey("Settings.StackCards"))                
                    PlayerPrefs.SetInt("Settings.StackCards", 1);
                _stackCards = PlayerPrefs.GetInt("Settings.StackCards");
            }
            return _stackCards;
        }
        set
        {
            _stackCards = value;
            PlayerPrefs.SetInt("Settings.StackCards", _stackCards);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Same lazy pattern as StackCards, with a default of 0.75.
    /// </summary>
    float _animationsSpeed = -1;
    public float AnimationsSpeed
    {
        get
        {
            if (_animationsSpeed == -1)
            {
                if (!PlayerPrefs.HasKey("Settings.AnimationsSpeed"))
                    PlayerPrefs.SetFloat("Settings.AnimationsSpeed", 0.75f);
                _animationsSpeed = PlayerPrefs.GetFloat("Settings.AnimationsSpeed");
            }
            return _animationsSpeed;
        }
        set
        {
            _animationsSpeed = value;
            PlayerPrefs.SetFloat("Settings.AnimationsSpeed", _animationsSpeed);
            PlayerPrefs.Save();
        }
    }

    #region Text Icons

    public static string TextIconsMatcher(string text)
    {
        // Replacement is exact and case-sensitive. For example, "Pay {gold}" becomes "Pay "
        // followed by the tag for tutorial_icons_3, and unknown tokens stay as written.
        StringBuilder sb = new StringBuilder(text);
        //change the curly bracket tokens into sprite tags
        sb.Replace("{expend}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_0\">");
        sb.Replace("{offence}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_8\">");
        sb.Replace("{defense}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_2\">");
        sb.Replace("{arrow}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_1\">");
        sb.Replace("{gold}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_3\">");
        sb.Replace("{evil}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_4\">");
        sb.Replace("{wild}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_5\">");
        sb.Replace("{sage}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_6\">");
        sb.Replace("{good}", "<sprite=\"tutorial_icons\" name=\"tutorial_icons_7\">");
        return sb.ToString();
    }

    #endregion
}
