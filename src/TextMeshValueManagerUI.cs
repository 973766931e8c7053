/*
 * A UI version for a single TextMeshProUGUI label, with default text, optional hiding on Start and
 * a rotation helper.
 */
using TMPro;
using UnityEngine;

public class TextMeshValueManagerUI : MonoBehaviour {

    public TextMeshProUGUI textValue;
    public bool hideOnStart;
    public string defValue;

    /// <summary>
    /// Either Show sets this flag, so if Show runs before Start, Start skips the default text and
    /// the hiding and the shown value stays.
    /// </summary>
    bool _inited = false;

	// Use this for initialization
	void Start ()
    {
        if (_inited) return;
        if (!string.IsNullOrEmpty(defValue))
        {
            textValue.text = defValue;
        }
        if (hideOnStart)
        {
            Hide();
        }
    }

    public void Show(string newValue)
    {
        _inited = true;
        textValue.text = newValue;
        Show();
    }

    public void Show()
    {
        _inited = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void UpdateRotation(Quaternion cardRotation)
    {
        // Only the card's y angle is used, and it becomes a roll around z.
        transform.localRotation = Quaternion.Euler(0, 0, cardRotation.eulerAngles.y);
    }

}
