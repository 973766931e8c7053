/*
 * Sends one move to the server as a coroutine and writes the outcome back onto the SendRequest,
 * whose status the caller watches. The move is serialized, encrypted with the network key salted
 * by the game id, and wrapped beside the plain game id. It is posted through wwwCall, and the
 * reply is decrypted with the same salted key and parsed. Success fills response and sets Done;
 * failure clears response and stores the message and a status taken from the exception.
 */
using System.Collections;
using System.Collections.Generic;
using EpicServerCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using com.belvaro;
using com.belvaro.rtnetwork;
using qualenia.Functional;

public class EpicSender : MonoBehaviour, ISender
{
    public WwwCall wwwCall;

    public IEnumerator Send(SendRequest request)
    {
        request.status = NetworkStatus.InProgress;

        var headers = new Dictionary<string, string>();

        // request.message must be an EpicNetworkSendMessage whose ClientData and MoveData hold
        // JSON object text, since the as-cast gives null otherwise and JObject.Parse throws on
        // anything but an object.
        var m = request.message as EpicNetworkSendMessage;
        string sendData = JsonConvert.SerializeObject(
            new SendData
            {
                RowVersion = request.eTag,
                MoveType = m.MoveType,
                ClientData = JObject.Parse(m.ClientData),
                MoveData = JObject.Parse(m.MoveData)
            }
        );
        qualenia.Aes128Key key = EpicConfig.networkKey.Salt(m.GameId);
        // The game id travels in clear beside the ciphertext, which is carried as a string field
        // of this outer JSON.
        string wrapper = JsonConvert.SerializeObject(new SendWrapper {gameid = m.GameId, data = qualenia.AesUtils.EncodeAesString(key, sendData).ToString()});
        Debug.Log("Sending " + sendData);
        var wwwRun = new WwwRun(wwwCall.GenerateJson(wrapper, headers));
        yield return wwwCall.RunWww(wwwRun);
        wwwRun.GetDecrypted(EpicConfig.networkKey.Salt(m.GameId))
            .SelectMany(ParseResult)
            .MatchAction(
                res =>
                {
                    request.response = res;
                    request.errorMessage = null;
                    request.status = NetworkStatus.Done;
                },
                ex =>
                {
                    request.response = null;
                    request.errorMessage = ex.Message;
                    QualeniaLogger.LogWarning(ex.Message);
                    // A NetworkException supplies its own status; any other failure counts as
                    // FatalError, and only FatalError sends a trace to the server.
                    request.status = ex is NetworkException ? (ex as NetworkException).status : NetworkStatus.FatalError;
                    if (request.status == NetworkStatus.FatalError)
                    {
                        TelemetrySaver.SaveTraceOnServer(ex.Message, ex.StackTrace, "EpicSender.Send", true);
                    }
                }
            );
    }

    private static Exceptional<NetworkResponse> ParseResult(string data)
    {
        // Exceptional.From turns a deserialize exception into a failed result, so it reaches the
        // error branch in Send; replies here are tagged timerOnly, while websocket messages are
        // tagged normal.
        return Exceptional.From<NetworkResponse>(() =>
        {
            var wrappedData = JsonConvert.DeserializeObject<NetworkSingleMoveReturn>(data, GameMove.settings);

            return new NetworkResponse(wrappedData.moveorder, wrappedData.rowversion,
                new EpicNetworkReceiveMessage(wrappedData.movedata, wrappedData.player1secondsleft, wrappedData.player2secondsleft, NetworkMessageType.timerOnly, wrappedData.senderidx));
        });
    }

    class SendData
    {
        [JsonProperty(PropertyName = "RowVersion")] public string RowVersion;
        [JsonProperty(PropertyName = "MoveType")] public string MoveType;
        /// <summary>
        /// JObject fields embed the client and move data as nested JSON objects rather than escaped
        /// strings.
        /// </summary>
        [JsonProperty(PropertyName = "ClientData")] public JObject ClientData;
        [JsonProperty(PropertyName = "MoveData")] public JObject MoveData;
    }

    class SendWrapper
    {
        [JsonProperty(PropertyName = "gameid")] public int gameid;
        [JsonProperty(PropertyName = "data")] public string data;
    }
}
