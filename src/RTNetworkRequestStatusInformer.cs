/*
 * Shows a live debug readout of an RTNetworkManager. Start locates the manager once. Every frame,
 * Update copies the manager's etag, sequence number, queue values and receiver time into
 * TextMeshPro labels, along with the state of its current send and poll requests. A missing
 * request, or a null response or error message, is shown as the "Null" text instead.
 * ToggleMainParentClick opens or hides the panel and keeps the button label in step.
 */
using UnityEngine;
using com.belvaro.rtnetwork;
using TMPro;

public class RTNetworkRequestStatusInformer : MonoBehaviour
{
    [Header("Controls")]
    public GameObject MainParent;
    public TextMeshProUGUI ToggleButtonText;

    // Debug values
    [Header("Debug values texts")]
    public TextMeshProUGUI EtagText;
    public TextMeshProUGUI NumText;
    public TextMeshProUGUI SendQueueCountText;

    public TextMeshProUGUI SendEtagText;
    public TextMeshProUGUI SendResponseText;
    public TextMeshProUGUI SendStatusText;
    public TextMeshProUGUI SendErrorMessageText;

    public TextMeshProUGUI ReceiverTimeText;
    public TextMeshProUGUI PollerTimeText;
    public TextMeshProUGUI ReceiveQueueCountText;

    public TextMeshProUGUI PollSequenceText;
    public TextMeshProUGUI PollStatusText;
    public TextMeshProUGUI PollResponseText;
    public TextMeshProUGUI PollErrorMessageText;


    private RTNetworkManager netManager;

    private const string NullReq = "Null";

    /// <summary>
    /// Update dereferences netManager every frame, so an RTNetworkManager must exist in the scene
    /// by the time Start runs.
    /// </summary>
    public void Start()
    {
        // Finding manager. Is bad but ok, because easy to debug and obvious
        netManager = FindObjectOfType<RTNetworkManager>();    
    }

    // Update is called once per frame
    public void Update()
    {
        // General
        EtagText.text = netManager.NextEtag;
        NumText.text = netManager.LastSequenceNum.ToString();
        SendQueueCountText.text = netManager.SendingMessagesQueue.ToString();

        // Send request
        var s = netManager.SendRequest;

        // The request is checked before its inner values, so a request with no response yet still
        // shows its etag and status.
        SendEtagText.text = (s != null) ? s.eTag : NullReq;
        SendResponseText.text = (s != null && s.response != null) ? s.response.ToString() : NullReq;
        SendStatusText.text = (s != null) ? s.status.ToString() : NullReq;
        SendErrorMessageText.text = (s != null && s.errorMessage != null) ? s.errorMessage.ToString() : NullReq;

        ReceiverTimeText.text = netManager.LastMessagesFromReceiverTime.ToString();
        ReceiveQueueCountText.text = netManager.ReceivedMessagesQueue.ToString();

        // Poll request
        var p = netManager.PollRequest;

        PollSequenceText.text = (p != null) ? p.sequenceNum.ToString() : NullReq;
        PollStatusText.text = (p != null) ? p.status.ToString() : NullReq;
        PollResponseText.text = (p != null && p.response != null) ? p.response.ToString() : NullReq;
        PollErrorMessageText.text = (p != null && p.errorMessage != null) ? p.errorMessage.ToString() : NullReq;
    }

    public void ToggleMainParentClick()
    {
        // The new state comes from activeSelf, so the label always matches what the panel shows
        // after the click.
        var newStatus = !MainParent.activeSelf;
        MainParent.SetActive(newStatus);
        ToggleButtonText.text = newStatus ? "Close Net Debug Panel" : "Open Net Debug Panel";
    }

}
