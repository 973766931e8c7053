using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// A platform's push-notification client. At log-in it starts the device and, once the device
    /// has a token, registers it for the user with the game server; at log-out it unregisters it.
    /// </summary>
    public abstract class PushClient : MonoBehaviour
    {
        public abstract string submitPlatform { get; }

        public abstract string DeviceToken { get; }

        public abstract void DeviceStart();

        public void LogIn()
        {
            DeviceStart();
            Submit("push/register");
        }

        public void LogOut()
        {
            Submit("push/unregister");
        }

        private void Submit(string endpoint)
        {
            var serverUrl = WwwCallSettings.ServerUrl;
            if (string.IsNullOrEmpty(DeviceToken) || serverUrl == null || !LoginInfo.Instance.IsLoggedIn)
            {
                QualeniaLogger.Log("[PushClient] {0}: no device token for {1}", endpoint, submitPlatform);
                return;
            }
            var form = new WWWForm();
            form.AddField("platform", submitPlatform);
            form.AddField("token", DeviceToken);
            new WWW(serverUrl + endpoint, form.data,
                new System.Collections.Generic.Dictionary<string, string> { { "Auth", LoginInfo.Instance.UserToken } });
        }
    }
}
