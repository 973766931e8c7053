using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Base for a backdrop living in its own additive scene; subclasses supply the fades and the
/// settings.
/// </summary>
public class BackdropScreen : MonoBehaviour
{
    /// <summary>
    /// The scene name is what the cross-fader compares with the requested backdrop name.
    /// </summary>
    public string SceneName => gameObject.scene.name;

    public static BackdropScreen FindBackdrop()
    {
        return FindObjectOfType<BackdropScreen>();
    }

    /// <summary>
    /// Fade the currently active backdrop and destroy it.
    /// </summary>
    public IEnumerator UnloadBackdropRoutine(float fadeTime, bool unloadScene = true, Action onComplete = null)
    {
        // Fade the current backdrop
        yield return StartCoroutine(FadeOut(fadeTime));

        if (unloadScene)
        {
            // Destroy new backdrop because it is not required any longer
            AsyncOperation unloadOperation = SceneManager.UnloadSceneAsync(this.gameObject.scene);
            yield return unloadOperation;
        }

        // Report after our job is done
        onComplete?.Invoke();
    }

    /// <summary>
    /// Should fade out our scene.
    /// </summary>
    /// <param name="fadeTime">How long should this operation last</param>
    protected virtual IEnumerator FadeOut(float fadeTime)
    {
        // The default fades are empty, so a plain backdrop switches at once.
        yield break;
    }

    /// <summary>
    /// When created from scene, should start with current settings.<br />
    /// When created from scene, should fade in.
    /// </summary>
    /// <param name="fadeTime">How long should this operation last</param>
    public virtual IEnumerator FadeIn(float fadeTime)
    {
        yield break;
    }

    /// <summary>
    /// Should apply settings.
    /// </summary>
    /// <param name="settings">Backdrop specific configuration preset</param>
    public virtual void ApplySettings(Color settings)
    {
    }
}
