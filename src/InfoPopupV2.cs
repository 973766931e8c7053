using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The newer screens' message popup: a title, a message and one or two buttons. A button closes
/// the popup, then runs its action; the second button shows only when it has a caption.
/// </summary>
public class InfoPopupV2 : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _message;
    [SerializeField] private ButtonWithTextMesh _button1;
    [SerializeField] private ButtonWithTextMesh _button2;

    private Action _action1;
    private Action _action2;

    private void Awake()
    {
        _button1.onClick.AddListener(() => Click(_action1));
        _button2.onClick.AddListener(() => Click(_action2));
    }

    public void Show(string title, string message, string button1Text, Action button1Action = null,
        string button2Text = null, Action button2Action = null)
    {
        _title.text = title;
        _message.text = message;
        _button1.SetText(button1Text);
        _action1 = button1Action;
        _button2.gameObject.SetActive(button2Text != null);
        if (button2Text != null)
        {
            _button2.SetText(button2Text);
        }
        _action2 = button2Action;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    private void Click(Action action)
    {
        Close();
        action?.Invoke();
    }
}
