/*
 * Keeps one counter badge for each distinct counter name on a card, and shows a shared tooltip
 * when a badge is clicked. UpdateCounters takes the full current list, in which a name repeated n
 * times means a count of n. It creates badges for new names, refreshes the count text of every
 * present name and destroys badges whose names are gone. Badges call ShowTip, which moves the
 * tooltip level with the clicked badge before showing it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardCountersManager : MonoBehaviour
{
    public GameObject counterPrefab;
    public CounterTooltipManager tooltip;
    private Dictionary<string, CounterManager> _activeCounters;

    public void UpdateCounters(string[] counters)
    {
        if (_activeCounters == null)
        {
            _activeCounters = new Dictionary<string, CounterManager>();
        }

        // This starts as every existing name, and names still present are taken out below, so
        // whatever remains is stale. For example, with badges a and c and input ["a","a","b"], a
        // is updated to 2, b is created with 1 and c is destroyed.
        List<string> toRemove = new List<string>(_activeCounters.Select(x => x.Key).ToArray());
        Dictionary<string, int> counted = new Dictionary<string, int>();
        // A null or empty array skips this block, so every existing badge is destroyed below.
        if (counters != null && counters.Length > 0)
        {
            for (int i = 0; i < counters.Length; i++)
            {
                if (!counted.ContainsKey(counters[i]))
                {
                    counted.Add(counters[i], 0);
                }
                counted[counters[i]]++;
            }
            foreach (var counter in counted)
            {
                if (_activeCounters.ContainsKey(counter.Key))
                {
                    toRemove.Remove(counter.Key);
                }

                if (!_activeCounters.ContainsKey(counter.Key))
                {
                    AddCounter(counter.Key);
                }

                _activeCounters[counter.Key].Init(this, counter.Value.ToString(), counter.Key);
            }
        }
        foreach (var removeIt in toRemove)
        {
            Destroy(_activeCounters[removeIt].gameObject);
            _activeCounters.Remove(removeIt);
        }
    }

    public void ShowTip(GameObject target, string description)
    {

        Vector3 pos = tooltip.transform.localPosition;
        // Only Y changes, to 50 units above the badge; X and Z keep the tooltip's current values.
        pos.y = target.transform.localPosition.y + 50;
        tooltip.transform.localPosition = pos;
        tooltip.Show(description);
    }

    private void AddCounter(string key)
    {
        var go = Instantiate(counterPrefab);
        go.transform.SetParent(transform, false);
        var counter = go.GetComponent<CounterManager>();
        _activeCounters.Add(key, counter);
    }
}
