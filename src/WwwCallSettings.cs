using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings shared by the server calls: where the game server is and what each request carries.
/// The server address is the ServerUrl text resource, so one setting points every call at a
/// server.
/// </summary>
public class WwwCallSettings : ScriptableObject
{
    /// <summary>
    /// Lets a subclass add headers (a session token...) to a request about to go to url; call may
    /// be null when the request is not made by a WwwCall.
    /// </summary>
    public virtual void PreCall(WwwCall call, Dictionary<string, string> headers, string url)
    {
    }

    /// <summary>
    /// The server's base address from the ServerUrl resource, ending with '/', so a relative path
    /// can be appended to it; null when there is no such resource.
    /// </summary>
    public static string ServerUrl
    {
        get
        {
            var setting = Resources.Load<TextAsset>("ServerUrl");
            return setting == null ? null : setting.text.Trim().TrimEnd('/') + "/";
        }
    }

    public string GetServerUrl()
    {
        return ServerUrl ?? throw new System.InvalidOperationException("No ServerUrl resource");
    }
}
