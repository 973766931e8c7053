using UnityEngine;

/// <summary>
/// Keeps the older screen stack reachable from any scene; UiNavManager creates it when first used.
/// </summary>
public class UiNavManagerHelper : MonoBehaviour
{
    public UiNavManager navManager;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
