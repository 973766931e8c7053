using System;
using UnityEngine;
using com.belvaro;

/// <summary>
/// Posts an error trace, with the session's telemetry properties, to the game server named by the
/// ServerUrl resource. Fire and forget: the request runs on its own.
/// </summary>
public static class TelemetrySaver
{
    public static void SaveTraceOnServer(string message, string stackTrace, string source, bool networkError = false)
    {
        var serverUrl = WwwCallSettings.ServerUrl;
        if (serverUrl == null)
        {
            QualeniaLogger.LogWarning("[TelemetrySaver] No ServerUrl resource, trace from {0} not sent", source);
            return;
        }

        var form = new WWWForm();
        form.AddField("message", message ?? string.Empty);
        form.AddField("stacktrace", stackTrace ?? string.Empty);
        form.AddField("source", source);
        form.AddField("network", networkError ? "1" : "0");
        form.AddField("time", DateTime.UtcNow.ToString("o"));
        foreach (var prop in Telemetry.Instance.GetProps())
        {
            form.AddField("prop." + prop.Key, prop.Value ?? string.Empty);
        }
        new WWW(serverUrl + "telemetry/trace", form);
    }
}
