/*
 * When PreCall runs with a stored user token, adds it as the "token" header; otherwise headers
 * stay untouched.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class WwwEpicNotifySettings : WwwCallSettings
{
    public override void PreCall(WwwCall call, Dictionary<string, string> headers, string url)
    {
        // Attach User Token
        if(!string.IsNullOrEmpty(LoginInfo.Instance.UserToken))
        {
            headers["token"] = LoginInfo.Instance.UserToken;
        }
    }
}
