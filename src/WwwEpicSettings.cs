/*
 * When PreCall runs with a stored user token, adds it as the Auth header plus the core version;
 * when logged out, neither header is added.
 */
using System.Collections.Generic;
using EpicServerCore;
using UnityEngine;

[CreateAssetMenu]
public class WwwEpicSettings : WwwCallSettings
{
    public override void PreCall(WwwCall call, Dictionary<string, string> headers, string url)
    {
        // Attach Auth
        if(!string.IsNullOrEmpty(LoginInfo.Instance.UserToken))
        {
            headers["Auth"] = LoginInfo.Instance.UserToken;
            headers["coreversion"] = EpicConfig.coreVersion.ToString();
        }
    }
}
