/*
 * Holds one shared map of session property values, guarded by a lock on the map itself so that
 * threads can set and read it.
 */
using System.Collections.Generic;

/// <summary>
/// Session properties (the user id, ...) sent along with every trace.
/// </summary>
public class Telemetry
{
    private static readonly Telemetry instance = new Telemetry();

    private readonly Dictionary<string, string> _props = new Dictionary<string, string>();

    public static Telemetry Instance => instance;

    public void SetProp(string name, string value)
    {
        lock (_props)
        {
            _props[name] = value;
        }
    }

    public Dictionary<string, string> GetProps()
    {
        lock (_props)
        {
            // Returns a copy, so callers can enumerate it while SetProp keeps writing.
            return new Dictionary<string, string>(_props);
        }
    }
}
