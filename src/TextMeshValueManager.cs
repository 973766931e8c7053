/*
 * Drives one or two world-space TextMeshPro labels. Start applies the default text and the
 * optional hiding, Show and Hide toggle the object, and UpdateRotation counter-rotates it against
 * a card.
 */
using UnityEngine;
using TMPro;

public class TextMeshValueManager : MonoBehaviour {

    public TextMeshPro textValue;
    public TextMeshPro textValue2;
    public bool hideOnStart;

    public string defValue;

    /// <summary>
    /// This property is write-only: every assignment goes to textValue and is mirrored to
    /// textValue2 when that label is set.
    /// </summary>
    private string TextDisplay
    {
        set
        {
            textValue.text = value;
            if (textValue2 != null)
            {
                textValue2.text = value;
            }
        }
    }

    // Use this for initialization
    void Start () {
        if (!string.IsNullOrEmpty(defValue))
        {
            TextDisplay = defValue;
        }
        if (hideOnStart)
        {
            Hide();
        }
    }

    public void Show(string newValue)
    {
        TextDisplay = newValue;
        Show();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    public void UpdateRotation(Quaternion cardRotation)
    {
        // Each Euler angle of the card rotation is negated and applied as the local rotation.
        transform.localRotation = Quaternion.Euler(-cardRotation.eulerAngles.x, -cardRotation.eulerAngles.y, -cardRotation.eulerAngles.z);
    }

}
