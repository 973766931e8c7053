/*
 * Each frame, writes the linked sky's time of day, rounded to two decimals, into a UI text once
 * both references are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
    public SunSkySystem debugSky;
    public Text outText;

    private void Update()
    {
        if (debugSky != null && outText != null)
        {
            outText.text = string.Format("{0:0.00}", debugSky.timeOfDay);
        }
    }
}
