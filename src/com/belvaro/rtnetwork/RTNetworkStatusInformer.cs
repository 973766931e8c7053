/*
 * Each frame reads the manager's current send and its receiver's status and shows or hides
 * errorText to match; once the channel stops running the text is hidden whatever the send or
 * connection state.
 */
using TMPro;
using UnityEngine;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// Shows errorText while the channel runs and its connection is down or a send is being retried.
    /// </summary>
    public class RTNetworkStatusInformer : MonoBehaviour
    {
        public RTNetworkManager networkManager;
        public TextMeshProUGUI errorText;

        private void Update()
        {
            var send = networkManager.SendRequest;
            // A send still InProgress that carries an error message is one SendLoop is waiting to
            // retry, since it keeps SendRequest set across the wait.
            var sendTrouble = send != null && send.status == NetworkStatus.InProgress && send.errorMessage != null;
            var receiver = networkManager.receiver;
            var connectionTrouble = receiver != null && receiver.Status == NetworkStatus.InProgress;
            var show = networkManager.IsRunning && (sendTrouble || connectionTrouble);
            if (show)
            {
                errorText.text = sendTrouble ? "Connection problem, retrying..." : "Connecting...";
            }
            if (errorText.gameObject.activeSelf != show)
            {
                errorText.gameObject.SetActive(show);
            }
        }
    }
}
