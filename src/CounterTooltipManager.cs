/*
 * Implements a tooltip that hides itself showTime real-time seconds after the last Show call.
 * Calling Show again while visible restarts that delay, and Update runs only while the object is
 * active.
 */
using com.belvaro;
using TMPro;
using UnityEngine;

public class CounterTooltipManager : MonoBehaviour
{
    public TextMeshProUGUI textValue;
    public float showTime;
    private float _showStarted;

    public void Show(string description)
    {
        _showStarted = Time.realtimeSinceStartup;
        textValue.text = description;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (_showStarted + showTime < Time.realtimeSinceStartup)
        {
            gameObject.SetActive(false);
        }
    }
}
