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
    /// The server's base address, ending with '/', so a relative path can be appended to it.
    /// </summary>
    public string GetServerUrl()
    {
        return Resources.Load<TextAsset>("ServerUrl").text.Trim().TrimEnd('/') + "/";
    }
}
