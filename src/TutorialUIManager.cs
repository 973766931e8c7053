using System.Linq;
using EpicTutorial;
using UnityEngine;

/// <summary>
/// A holder of UI elements that a tutorial step filters: it may leave only some children active
/// (leaveActiveElement, comma-separated) and turn others off (deactivateElement). The last filter
/// is kept, so it can be applied again when the holder's panel is rebuilt.
/// </summary>
public class TutorialUIManager : MonoBehaviour
{
    private UIFilter _filter;

    public void Apply(UIFilter filter)
    {
        _filter = filter;
        Apply();
    }

    public void Apply()
    {
        if (_filter == null) return;
        var leave = Names(_filter.leaveActiveElement);
        var off = Names(_filter.deactivateElement);
        foreach (Transform child in transform)
        {
            var name = child.gameObject.name;
            if (leave.Length > 0)
            {
                child.gameObject.SetActive(leave.Contains(name));
            }
            if (off.Contains(name))
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    private static string[] Names(string list)
    {
        return string.IsNullOrEmpty(list)
            ? new string[0]
            : list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
    }
}
