/*
 * Turns UxmlBrowser click strings into screen navigation. Awake adds two handlers to the browser's
 * ClickHandler, and each acts only on its own command by finding the Nav2Screen in the scene and
 * pushing or popping through it.
 */
using UnityEngine;
using qualenia.cardsystem;
using qualenia.Functional;
using qualenia.uxml;

[RequireComponent(typeof(UxmlBrowser))]
public class UxmlScreenCommandsHandler : MonoBehaviour
{
    private const string PushCommand = "pushscreen:";
    private const string PopCommand = "popscreen2";

    private void Awake()
    {
        var browser = GetComponent<UxmlBrowser>();
        browser.ClickHandler += PushScreenClickHandler;
        browser.ClickHandler += PopScreenClickHandler;
    }

    private void PushScreenClickHandler(string s)
    {
        if (s.StartsWith(PushCommand))
        {
            // The text after the prefix is the screen name, so "pushscreen:Shop" pushes "Shop".
            Option.Some(FindObjectOfType<Nav2Screen>()).MatchAction(
                screen => screen.PushScreen(s.Substring(PushCommand.Length)));
        }
    }

    private void PopScreenClickHandler(string s)
    {
        if (string.Equals(s, PopCommand))
        {
            Option
                .Some(FindObjectOfType<Nav2Screen>())
                .MatchAction(screen => screen.PopScreen());
        }
    }
}
