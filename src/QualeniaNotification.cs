using System.Collections;

/// <summary>
/// A push or in-app notification: its text, whether an alert shows it, and the data it carries
/// (e.g. "gameid", "draftid").
/// </summary>
public class QualeniaNotification
{
    public string message;
    public bool ShowAlert;
    public Hashtable userData;

    /// <summary>
    /// The value under key as text, or null.
    /// </summary>
    public string GetUserData(string key)
    {
        return userData == null || userData[key] == null ? null : userData[key].ToString();
    }
}
