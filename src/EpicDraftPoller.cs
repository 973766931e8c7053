/*
 * Polls the server for the current draft state as a coroutine. It sends the draft id and decrypts
 * the reply with the network key salted by that id. On success it sets a single NetworkResponse on
 * the request; otherwise it records the error and status.
 */
using System.Collections;
using com.belvaro;
using com.belvaro.rtnetwork;
using EpicServerCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using qualenia.Functional;

public class EpicDraftPoller : MonoBehaviour, IPoller
{
	public DarkDraftBoard darkDraftBoard;
	public WwwCall wwwCall;

	public IEnumerator Poll(PollRequest request)
    {
		request.status = NetworkStatus.InProgress;
        var getparams=new System.Collections.Generic.Dictionary<string, string>();
        getparams.Add("draftid", darkDraftBoard.draftId.ToString());

		var wwwRun = new WwwRun(wwwCall.Generate(getparams, null));
		yield return wwwCall.RunWww(wwwRun);

		var dataOrException = NetworkHelpers.GetDecrypted(wwwRun, EpicConfig.networkKey.Salt(darkDraftBoard.draftId));
		dataOrException
			.SelectMany(ParseResult)
			.MatchAction(res =>
				{
					res.sequenceNum = darkDraftBoard.sequenceNum + 1;
					request.response = new[]
					{
						res
					};
					request.errorMessage = null;
					request.status = NetworkStatus.Done;
				},
				ex =>
				{
					request.response = null;
					request.errorMessage = ex.Message;
					QualeniaLogger.LogWarning(ex.Message);
					// Network exceptions carry their own status; anything else is fatal, and its
					// trace is also saved on the server.
					request.status = ex is NetworkException ? (ex as NetworkException).status : NetworkStatus.FatalError;
					if (request.status == NetworkStatus.FatalError)
					{
						TelemetrySaver.SaveTraceOnServer(ex.Message, ex.StackTrace, "EpicDraftPoller.Poll", true);
					}
				});
    }

	static Exceptional<NetworkResponse> ParseResult(string data)
    {
	    // Expects a JSON object with a "draft" object holding a "rowversion"; the whole draft
	    // object is passed on as the message's jsonData.
	    return Exceptional.From(() =>
	    {
			Debug.LogWarning("[ParseResult] data = " + data);
		    var game = JsonConvert.DeserializeObject<JObject>(data);
			var draft = game["draft"].Value<JObject>();
			return new NetworkResponse(0, draft["rowversion"].Value<string>(), new EpicDarkDraftReceiveMessage()
			{
				jsonData = draft,
				NetworkMessageType = NetworkMessageType.normal,
			});
	    });
    }
}
