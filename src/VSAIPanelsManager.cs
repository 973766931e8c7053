/*
 * Holds the three mode panels that VSAIUIController switches between.
 */
using UnityEngine;

public class VSAIPanelsManager : MonoBehaviour
{
    public GameObject beginnerPanel;
    public GameObject limitedPanel;
    public GameObject constructedPanel;
}
