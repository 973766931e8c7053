using UnityEngine;

/// <summary>
/// Marks an object that belongs to some builds only, and tells which build this is: this build
/// is a Steam build when it was started by the Steam client (SteamManager), and it is a development
/// build only when the engine's build says so.
/// </summary>
public class PlatformSpecificObject : MonoBehaviour
{
    /// <summary>
    /// Set on objects meant for development builds (the FPS counter, the console).
    /// </summary>
    public bool IsDevelopmentBuild;

    public static bool IsSteamBuild => SteamManager.Initialized;

    public static bool IsDevBuild => Debug.isDebugBuild;
}
