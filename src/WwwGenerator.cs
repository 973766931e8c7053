using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One prepared request: its address, body and headers. Each Create starts a new request, so the
/// same call can be run again.
/// </summary>
public class WwwGenerator
{
    private readonly byte[] _postData;
    private readonly Dictionary<string, string> _headers;

    public WwwGenerator(string url, byte[] postData, Dictionary<string, string> headers)
    {
        this.url = url;
        _postData = postData;
        _headers = headers;
    }

    public string url { get; private set; }

    /// <summary>
    /// A GET without body, a POST with one.
    /// </summary>
    public WWW Create()
    {
        return new WWW(url, _postData, _headers);
    }
}
