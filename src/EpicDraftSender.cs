/*
 * Sends a dark-draft message to the server as a coroutine and records the outcome on the
 * SendRequest. The message is stamped with the request's eTag as row version, serialized to JSON,
 * AES-encrypted with the network key salted by the draft id, and posted as a form. The reply is
 * decrypted with the same salted key and parsed into a NetworkResponse. Success or failure is then
 * written to the request's response, errorMessage and status.
 */
using System.Collections;
using System.Collections.Generic;
using com.belvaro;
using EpicServerCore;
using com.belvaro.rtnetwork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using qualenia;
using qualenia.Functional;

public class EpicDraftSender : MonoBehaviour, ISender {
    public DarkDraftBoard darkDraftBoard;
    public WwwCall wwwCall;

    public IEnumerator Send(SendRequest request) {
        request.status = NetworkStatus.InProgress;

        var headers = new Dictionary<string, string>();
        // The as cast gives null for any other message type, so this sender expects an
        // EpicDarkDraftSendMessage.
        var network = request.message as EpicDarkDraftSendMessage;
        network.RowVersion = request.eTag;

        var sendData = JsonConvert.SerializeObject(network);
        Debug.Log($"Sending {sendData}");

        var key = EpicConfig.networkKey.Salt(network.DraftId);
        var crypt = AesUtils.EncodeAesString(key, sendData.ToString());
        var formData = new WWWForm();
        formData.AddField("DraftId", network.DraftId);
        formData.AddField("Data", crypt.ToString());
        var x = new WwwRun(wwwCall.Generate(formData.data, headers));
        yield return wwwCall.RunWww(x);
        var decrypt = NetworkHelpers.GetDecrypted(x, EpicConfig.networkKey.Salt(network.DraftId));
        decrypt
            .SelectMany(ParseResult)
            .MatchAction(
                res => {
                    // The response is numbered one past the board's current sequence number.
                    res.sequenceNum = darkDraftBoard.sequenceNum + 1;
                    request.response = res;
                    request.errorMessage = null;
                    request.status = NetworkStatus.Done;
                },
                ex => {
                    request.response = null;
                    request.errorMessage = ex.Message;
                    QualeniaLogger.LogWarning(ex.Message);
                    // A NetworkException keeps its own status; any other exception counts as fatal
                    // and is also saved to telemetry.
                    request.status = ex is NetworkException ? (ex as NetworkException).status : NetworkStatus.FatalError;
                    if (request.status == NetworkStatus.FatalError) {
                        TelemetrySaver.SaveTraceOnServer(ex.Message, ex.StackTrace, "EpicDraftSender.Poll", true);
                    }
                });
    }

    /// <summary>
    /// Expects the reply to hold a draft object with a rowversion string, which becomes the
    /// response tag while the draft itself travels as jsonData.
    /// </summary>
    private static Exceptional<NetworkResponse> ParseResult(string data) {
        return Exceptional.From(() => {
            var draft = JsonConvert.DeserializeObject<JObject>(data);
            draft = draft["draft"].Value<JObject>();
            return new NetworkResponse(0, draft["rowversion"].Value<string>(), new EpicDarkDraftReceiveMessage() {
                jsonData = draft,
                NetworkMessageType = NetworkMessageType.normal
            });
        });
    }
}
