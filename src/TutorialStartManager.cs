/*
 * Lazily locates a scene TutorialStartManager and starts tutorial chapters by pushing the
 * Battleboard screen.
 */
using System.Collections;
using UnityEngine;
using com.belvaro;

public class TutorialStartManager : MonoBehaviour
{
    public BaseUIController UIController;

    private static TutorialStartManager _instance;

    public QualeniaLog Logger = QualeniaLogger.GetLog("tutorial");

    public static TutorialStartManager Instance
    {
        get {
            // The found instance is cached; while none exists, the getter returns null and
            // searches again on the next access.
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialStartManager>();
            }
            return _instance;
        }
    }

    public void Start()
    {

    }

    public void StartChapter(string id)
    {
        Logger.Log("[StartChapter] id = " + id);
        var screenParams = new Hashtable();
        // The Battleboard screen receives the tutorial setup under the start key.
        screenParams["start"] = new EpicTutorial.StartTutorialGame(id, "tutorialChapter" + id);
        TutorialStartUIController.Instance.navManager.PushScreen("Battleboard", screenParams);
    }
}
