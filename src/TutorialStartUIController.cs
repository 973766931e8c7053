/*
 * On Start, consumes an AutostartChapter argument, if present, to launch that tutorial chapter
 * through TutorialStartManager.
 */
using System.Collections;
using UnityEngine;

public class TutorialStartUIController : BaseUIController
{
    private static TutorialStartUIController _instance;

    public static TutorialStartUIController Instance
    {
        get {
            // Lazy lookup that is cached after the first successful find.
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialStartUIController>();
            }
            return _instance;
        }
    }

    // Start is called before the first frame update
    private void Start()
    {
        Debug.Log("[TutorialStartUIController] [Start]");
        if (Args.ContainsKey("AutostartChapter"))
        {
            var AutostartChapter = GetStringArg("AutostartChapter");
            Debug.Log("[TutorialStartUIController] AutostartChapter = " + AutostartChapter);
            // Both the stored TutorialStart arguments and the local ones are cleared before
            // starting, so the key is used once.
            navManager.SetArgs("TutorialStart", null);
            ResetArgs(new Hashtable());
            TutorialStartManager.Instance.StartChapter(AutostartChapter);
        }
    }
}
