using System;
using Newtonsoft.Json.Linq;
using qualenia;
using qualenia.Functional;

namespace com.belvaro.rtnetwork
{
    /// <summary>
    /// Reading the server's encrypted answers.
    /// </summary>
    public static class NetworkHelpers
    {
        public static Exceptional<string> DecryptAes(string data, Aes128Key key)
        {
            return AesUtils.DecodeAes128String(data, key);
        }

        /// <summary>
        /// The answer is {"result":"ok","data":AES text} or {"result":"err","message":...}. No
        /// answer, or a server error, is a NetworkException to retry (InProgress); anything else
        /// that goes wrong is fatal.
        /// </summary>
        public static Exceptional<string> GetDecrypted(WwwRun run, Aes128Key key)
        {
            if (!run.IsGood)
            {
                var status = run.ResponseCode == -1 || run.ResponseCode >= 500 ? NetworkStatus.InProgress : NetworkStatus.FatalError;
                return Exceptional<string>.Raise(new NetworkException(status, run.TextOrError));
            }
            return Exceptional.From(() => JObject.Parse(run.Text))
                .Bind(json =>
                {
                    if (json["result"] == null || json["result"].ToString().ToLower() != "ok")
                    {
                        var message = json["message"] != null ? json["message"].ToString() : "Unable to parse result";
                        return Exceptional<string>.Raise(new Exception(message));
                    }
                    return DecryptAes(json["data"].Value<string>(), key);
                });
        }
    }
}
