using System.Collections.Generic;
using UnityEngine;
using com.belvaro.rtnetwork;
using qualenia;
using qualenia.Functional;

/// <summary>
/// One run of a prepared request and its outcome. A WwwCall runs it; running it again sends a new
/// request and replaces the outcome.
/// </summary>
public class WwwRun
{
    private WWW _www;
    private string _error;

    public WwwRun(WwwGenerator generator)
    {
        Generator = generator;
    }

    public WwwGenerator Generator { get; private set; }

    public bool IsDone { get; private set; }

    /// <summary>
    /// Done, and answered with a success status.
    /// </summary>
    public bool IsGood => IsDone && string.IsNullOrEmpty(_error);

    /// <summary>
    /// The response body.
    /// </summary>
    public string Text { get; private set; }

    public string TextOrError => IsGood ? Text : _error;

    /// <summary>
    /// The HTTP status code, or -1 when no answer came (no connection, bad address, timeout).
    /// </summary>
    public int ResponseCode { get; private set; }

    /// <summary>
    /// The AES payload of the answer, decrypted with key.
    /// </summary>
    public Exceptional<string> GetDecrypted(Aes128Key key)
    {
        return NetworkHelpers.GetDecrypted(this, key);
    }

    internal void Start()
    {
        IsDone = false;
        _www = Generator.Create();
    }

    /// <summary>
    /// True once the request has ended; the outcome is then set.
    /// </summary>
    internal bool Poll()
    {
        if (IsDone)
        {
            return true;
        }
        if (!_www.isDone)
        {
            return false;
        }
        Text = _www.text;
        _error = _www.error;
        ResponseCode = ParseStatus(_www.responseHeaders);
        IsDone = true;
        return true;
    }

    internal void TimeOut(string message)
    {
        Text = string.Empty;
        _error = message;
        ResponseCode = -1;
        IsDone = true;
    }

    /// <summary>
    /// The code in a status line such as "HTTP/1.1 200 OK".
    /// </summary>
    private static int ParseStatus(Dictionary<string, string> headers)
    {
        string status;
        int code;
        if (headers == null || !headers.TryGetValue("STATUS", out status))
        {
            return -1;
        }
        var parts = status.Split(' ');
        return parts.Length > 1 && int.TryParse(parts[1], out code) ? code : -1;
    }
}
