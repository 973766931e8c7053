using System;
using System.Collections;
using System.Collections.Generic;
using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The older screen stack, kept on this asset. Each screen is a scene loaded by name with the
/// arguments pushed with it, which the screen's BaseUIController reads. The scene showing when the
/// stack is first used (the newer screens' one, if any) becomes its first item.
/// </summary>
public class UiNavManager : ScriptableObject
{
    private class NavItem
    {
        public string Name;
        public Hashtable Args;
    }

    private readonly List<NavItem> _screenStack = new List<NavItem>();

    public int ScreensInStack => Stack.Count;

    private List<NavItem> Stack
    {
        get
        {
            if (_screenStack.Count == 0)
            {
                var showing = Object.FindObjectOfType<Nav2Screen>();
                _screenStack.Add(new NavItem { Name = showing != null ? showing.gameObject.scene.name : SceneManager.GetActiveScene().name });
                if (Object.FindObjectOfType<UiNavManagerHelper>() == null)
                {
                    var go = new GameObject("UiNavManagerHelper");
                    go.AddComponent<UiNavManagerHelper>().navManager = this;
                }
            }
            return _screenStack;
        }
    }

    public void PushScreen(string screen, Hashtable args = null)
    {
        PopAndPushScreen(screen, args, 0);
    }

    /// <summary>
    /// Drops the top screensToPop items (all of them at most) and loads the new screen.
    /// </summary>
    public void PopAndPushScreen(string screen, Hashtable args = null, int screensToPop = 1)
    {
        var stack = Stack;
        if (screensToPop > stack.Count || screensToPop < 0)
        {
            throw new IndexOutOfRangeException($"Can not pop {screensToPop} item(s) from screen stack with {stack.Count} item(s)");
        }
        stack.RemoveRange(stack.Count - screensToPop, screensToPop);

        if (HandToNewerScreens(args))
        {
            return;
        }

        stack.Add(new NavItem { Name = screen, Args = args });
        SceneManager.LoadScene(screen);
    }

    /// <summary>
    /// Reloads the screen below the top one, with the arguments it was pushed with.
    /// </summary>
    public void PopScreen()
    {
        var stack = Stack;
        if (stack.Count <= 1)
        {
            throw new Exception("Not enough screens to pop");
        }
        stack.RemoveAt(stack.Count - 1);
        SceneManager.LoadScene(stack[stack.Count - 1].Name);
    }

    /// <summary>
    /// Arguments of the topmost stacked screen of that name, or null.
    /// </summary>
    public Hashtable GetArgs(string screen)
    {
        var item = Find(screen);
        return item == null ? null : item.Args;
    }

    public void SetArgs(string screen, Hashtable args)
    {
        var item = Find(screen);
        if (item != null)
        {
            item.Args = args;
        }
    }

    private NavItem Find(string screen)
    {
        return _screenStack.FindLast(item => item.Name == screen);
    }

    /// <summary>
    /// The older screens hand a game to the board with a "start" argument (and "allowLeaving") and
    /// an online game with "StartGameId"; both are opened the way the newer screens open them, from
    /// the scene's Nav2Screen.
    /// </summary>
    private static bool HandToNewerScreens(Hashtable args)
    {
        if (args == null)
        {
            return false;
        }
        if (args["start"] is Infrastructure.StartGameBase start)
        {
            BattleboardUIController.StartBoard(Object.FindObjectOfType<Nav2Screen>(), start,
                args["allowLeaving"] as string != bool.FalseString);
            return true;
        }
        if (args["StartGameId"] != null)
        {
            var screen = Object.FindObjectOfType<Nav2Screen>();
            PlayOnlineManager.LoadGameId = Convert.ToInt32(args["StartGameId"]);
            // A showing online list is replaced, as the older stack replaces its top screen.
            PlayOnlineManager.OpenPlayOnline(screen, screen.gameObject.scene, screen.gameObject.scene.name == "PlayOnlineTest" ? 1 : 0);
            return true;
        }
        return false;
    }
}
