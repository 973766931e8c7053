using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs every backdrop load and fade-out one after another through an ActionQueue, so two switches
/// never overlap.
/// </summary>
public class BackdropScreenCrossFade : MonoBehaviour
{
    private ActionQueue _queue;

    public static BackdropScreenCrossFade Instance {get; private set;}

    [Range(.01f, 2f)]
    [SerializeField]
    private float fadeTime = .5f;

    private void Awake()
    {
        _queue = new ActionQueue(this);
        Instance = this;
    }
    
    /// <summary>
    /// Load the target level immediately or when any available cross fades (or loads) finish.
    /// </summary>
    /// <param name="bName"></param>
    public void LoadBackdrop(string bName, Color settings)
    {
        // Call routine immediately or when any available cross fades (or loads) finish
        _queue.Add(() => CrossFadeRoutine(bName, settings));
    }

    private IEnumerator CrossFadeRoutine(string newBackdropName, Color settings)
    {
        // This is found before the new scene loads, so it always refers to the old backdrop.
        BackdropScreen currentBackdrop = BackdropScreen.FindBackdrop();

        // Check if we load the same backdrop
        if (currentBackdrop != null && newBackdropName == currentBackdrop.SceneName)
        {
            // Ok, nothing to load
            // Duplicate call? Someone call `BackdropLoader` two times?
            currentBackdrop.ApplySettings(settings);
            StartCoroutine(currentBackdrop.FadeIn(fadeTime));

            yield break;
        }

        // Load new backdrop
        yield return SceneManager.LoadSceneAsync(newBackdropName, LoadSceneMode.Additive);

        // This is a good level change to make sure that the EventSystem can keep up with newly added
        // raycasters during their next update cycle (this eliminates a visual bug when using animated
        // buttons).
        yield return null;
        RefreshEventSystem();

        // The old backdrop fades and unloads before FindBackdrop runs again, so the lookup returns
        // the new one.
        if (currentBackdrop != null)
        {
            yield return StartCoroutine(currentBackdrop.UnloadBackdropRoutine(fadeTime, true));
        }

        // Check if we got a proper backdrop
        BackdropScreen newBackdrop = BackdropScreen.FindBackdrop();
        if (newBackdrop == null)
        {
            // No, it is not
            yield break;
        }

        // Apply settings and fade in new backdrop
        newBackdrop.ApplySettings(settings);
        // The fade-in is not awaited, so the queue moves on while it is still playing.
        StartCoroutine(newBackdrop.FadeIn(fadeTime));

        yield return null;
        RefreshEventSystem();
    }

    public void ForceFadeOut(Action after)
    {
        // Check if we got a proper backdrop
        BackdropScreen b = BackdropScreen.FindBackdrop();
        if (b != null)
        {
            // The scene stays loaded; only the fade runs before calling after.
            _queue.Add(() => ForceFadeOutRoutine(after));
        }
        else
        {
            // With no backdrop loaded, after runs at once and is never queued.
            after();
        }
    }

    private IEnumerator ForceFadeOutRoutine(Action after)
    {
        // Looked up when the step runs, so an earlier queued load cannot leave a stale backdrop.
        BackdropScreen b = BackdropScreen.FindBackdrop();
        if (b == null)
        {
            after();
            yield break;
        }
        yield return StartCoroutine(b.UnloadBackdropRoutine(fadeTime, false, after));
    }

    private void RefreshEventSystem()
    {
        // Toggling the EventSystem's GameObject off and on makes it pick up raycasters from the
        // newly loaded scene.
        EventSystem eventSystem = FindObjectOfType<EventSystem>();
        if (eventSystem != null)
        {
            eventSystem.gameObject.SetActive(false);
            eventSystem.gameObject.SetActive(true);
        }
    }
}
