/*
 * Starts tutorial chapters on the battleboard, naming each one tutorialChapter plus the id, e.g.
 * id 2 gives tutorialChapter2. The instance method starts the board only in the backdrop fade-out
 * callback; the static one starts it at once.
 */
using UnityEngine;
using qualenia.cardsystem;

public class TutorialScreen : MonoBehaviour
{
    [SerializeField] Nav2Screen screen;
    [SerializeField] BackdropFader fader;
    
    public void StartChapter(string id)
    {
        var start = new EpicTutorial.StartTutorialGame(id, "tutorialChapter" + id);
        fader.FadeOut(() =>
        {
            BattleboardUIController.StartBoard(screen, start, true);
        });
        
    }

    public static void StartChapter(Nav2Screen screen, int chapter)
    {
        var start = new EpicTutorial.StartTutorialGame(chapter.ToString(), "tutorialChapter" + chapter);

        BattleboardUIController.StartBoard(screen, start, true, 1);
    }
}
