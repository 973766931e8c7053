using UnityEngine;

/// <summary>
/// Triggers the menu setup at scene start, so the saved tab is applied after the controller exists.
/// </summary>
public class VSAIStartPoint : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        VSAIUIController.Instance.Init();
    }
}
