/*
 * Bug-report providers that each add what they know to a shared dictionary, record their name
 * under "providers", and return the same dictionary. The battleboard provider ensures a
 * "customdata" dictionary exists and sets "gameid" from the networked game, or "local". The lobby
 * provider only names itself. The prod-logs provider subscribes to QualeniaLogger shortly after
 * Start, keeps a rolling log of recent entries, and substitutes it for the report's log when that
 * log is nearly empty.
 */
using com.belvaro;
using EpicServerCore;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A provider of a bug report's data: each adds what it knows to the report and names itself in
/// the report's "providers" list.
/// </summary>
public abstract class BugReporterData : MonoBehaviour
{
    public abstract Dictionary<string, object> AddData(Dictionary<string, object> data);

    /// <summary>
    /// Whichever provider runs first creates the list, so names appear in the order the providers
    /// are called.
    /// </summary>
    protected void AddProviderName(Dictionary<string, object> data, string name)
    {
        if (!data.ContainsKey("providers"))
            data.Add("providers", new List<string>());
        (data["providers"] as List<string>).Add(name);
    }
}

public class EpicBugReporterBattleboard : BugReporterData
{
    public override Dictionary<string, object> AddData(Dictionary<string, object> data)
    {
        AddProviderName(data, "EpicBugReporterBattleboard");

        if (!data.ContainsKey("customdata"))
            data.Add("customdata", new Dictionary<string, object>());

        Dictionary<string, object> customdata = data["customdata"] as Dictionary<string, object>;
        GameController gameController = Battleboard.Instance.GameController as GameController;

        // An existing "gameid" is left as is. Without a networked game item, the string "local" is
        // stored instead.
        if (!data.ContainsKey("gameid"))
        {
            if (NetworkBattleBoard.Instance != null && NetworkBattleBoard.Instance.gameItem != null)
                data.Add("gameid", NetworkBattleBoard.Instance.gameItem.GameId.ToString());
            else
                data.Add("gameid", "local");
        }

        return data;
    }
}
public class EpicBugReporterLobby : BugReporterData
{
    public override Dictionary<string, object> AddData(Dictionary<string, object> data)
    {
        AddProviderName(data, "EpicBugReporterLobby");
        return data;
    }

}

public class EpicBugReporterProdLogsBattleboard : BugReporterData
{
    string _battleboardLog = "Start\n";
    private void Start()
    {
        // Subscription is delayed by 0.1 s through Invoke, which looks the method up by name, so
        // renaming SubscribeForLogs breaks it without a compile error.
        Invoke("SubscribeForLogs", 0.1f);
    }

    private void SubscribeForLogs()
    {
        QualeniaLogger.LogEntryAdded += logcallback;
    }

    /// <summary>
    /// Removes the handler from the static event so the logger stops appending to this component.
    /// </summary>
    private void OnDisable()
    {
        QualeniaLogger.LogEntryAdded -= logcallback;
    }

    void logcallback(string msg, string stack, LogType logType)
    {
        // Each entry ends with a blank line, and exceptions get their stack trace on the next
        // line. These "\n\n" separators are where the trimming loop cuts.
        _battleboardLog += string.Format("{0}{1}\n\n",
            msg,
            logType == LogType.Exception ? "\n" + stack : string.Empty);
        int lengthLimit = 20000;
        int limit = 0;
        // Example: at 20500 characters, the search for "\n\n" starts at index 500 and everything
        // before the match is dropped. Whole entries are kept, and the log stays under 20000. If
        // no separator is found, nothing changes and the loop stops at the 50-pass cap.
        while (_battleboardLog.Length >= lengthLimit)
        {
            int ind = _battleboardLog.IndexOf("\n\n", _battleboardLog.Length - lengthLimit);
            if (ind >= 0)
                _battleboardLog = _battleboardLog.Substring(ind);
            limit++;
            if (limit > 50)
                break;
        }
    }


    public override Dictionary<string, object> AddData(Dictionary<string, object> data)
    {
        AddProviderName(data, "EpicBugReporterProdLogsBattleboard");
        // The report must already contain "log". It is replaced only when it is under 100
        // characters and the collected log is over 100.
        string log = data["log"] as string;
        if (log.Length < 100 && _battleboardLog.Length > 100)
            data["log"] = _battleboardLog;
        return data;
    }
}
