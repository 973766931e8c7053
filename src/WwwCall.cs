using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

/// <summary>
/// One server call, set in its asset: the path of the endpoint, relative to the server address of
/// its settings, and the settings that add the session headers.
/// </summary>
[CreateAssetMenu]
public class WwwCall : ScriptableObject
{
    /// <summary>
    /// Relative to the server address (e.g. "account/login"); an address starting with "http" is
    /// used as it is.
    /// </summary>
    public string url;

    public WwwCallSettings settings;

    /// <summary>
    /// A request still unanswered after this many seconds fails (RunWww) or raises a
    /// TimeoutException (PostJson, GetRequest).
    /// </summary>
    public float timeoutSeconds = 30f;

    public string GetUrl()
    {
        return url.StartsWith("http") ? url : settings.GetServerUrl() + url.TrimStart('/');
    }

    /// <summary>
    /// A POST of postData (a form's data); a GET when postData is null.
    /// </summary>
    public WwwGenerator Generate(byte[] postData)
    {
        return Generate(postData, null);
    }

    public WwwGenerator Generate(byte[] postData, Dictionary<string, string> headers)
    {
        return Create(GetUrl(), postData, headers);
    }

    /// <summary>
    /// A GET with the parameters in its query string.
    /// </summary>
    public WwwGenerator Generate(Dictionary<string, string> parameters, Dictionary<string, string> headers = null)
    {
        var address = GetUrl();
        if (parameters != null && parameters.Count > 0)
        {
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            address += (address.Contains("?") ? "&" : "?") + query;
        }
        return Create(address, null, headers);
    }

    /// <summary>
    /// A POST of JSON text.
    /// </summary>
    public WwwGenerator GenerateJson(string json, Dictionary<string, string> headers)
    {
        var jsonHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
        jsonHeaders["Content-Type"] = "application/json";
        return Create(GetUrl(), Encoding.UTF8.GetBytes(json), jsonHeaders);
    }

    /// <summary>
    /// Sends the run's request and waits for its answer; yield it from a coroutine.
    /// </summary>
    public IEnumerator RunWww(WwwRun run)
    {
        var started = Time.realtimeSinceStartup;
        run.Start();
        while (!run.Poll())
        {
            if (Time.realtimeSinceStartup - started > timeoutSeconds)
            {
                run.TimeOut("Request timeout");
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Posts data as JSON; the observable gives the answer's text once per subscription.
    /// </summary>
    public IObservable<string> PostJson(object data, Dictionary<string, string> headers)
    {
        return Observe(GenerateJson(JsonConvert.SerializeObject(data), headers));
    }

    /// <summary>
    /// A GET; the observable gives the answer's text once per subscription.
    /// </summary>
    public IObservable<string> GetRequest(Dictionary<string, string> headers)
    {
        return Observe(Generate((byte[])null, headers));
    }

    private WwwGenerator Create(string address, byte[] postData, Dictionary<string, string> headers)
    {
        var allHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
        settings.PreCall(this, allHeaders, address);
        return new WwwGenerator(address, postData, allHeaders);
    }

    private IObservable<string> Observe(WwwGenerator generator)
    {
        return Observable.Create<string>(observer =>
        {
            var routine = WwwCallRunner.Run(ObserveRun(new WwwRun(generator), observer));
            return Disposable.Create(() => WwwCallRunner.Stop(routine));
        });
    }

    private IEnumerator ObserveRun(WwwRun run, IObserver<string> observer)
    {
        var started = Time.realtimeSinceStartup;
        run.Start();
        while (!run.Poll())
        {
            if (Time.realtimeSinceStartup - started > timeoutSeconds)
            {
                observer.OnError(new TimeoutException(run.Generator.url + " timed out"));
                yield break;
            }
            yield return null;
        }
        if (run.IsGood)
        {
            observer.OnNext(run.Text);
            observer.OnCompleted();
        }
        else
        {
            observer.OnError(new Exception(run.Generator.url + ": " + run.TextOrError));
        }
    }

    /// <summary>
    /// Runs the observables' requests: an asset can't run coroutines itself.
    /// </summary>
    private class WwwCallRunner : MonoBehaviour
    {
        private static WwwCallRunner _instance;

        public static Coroutine Run(IEnumerator routine)
        {
            if (_instance == null)
            {
                var go = new GameObject("WwwCallRunner");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<WwwCallRunner>();
            }
            return _instance.StartCoroutine(routine);
        }

        public static void Stop(Coroutine routine)
        {
            if (_instance != null && routine != null)
            {
                _instance.StopCoroutine(routine);
            }
        }
    }
}
