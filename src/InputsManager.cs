/*
 * Keyboard helper for forms. It strips tab, carriage return and one further character from the
 * listed input fields. Tab moves focus to the selectable below, and Enter presses the configured
 * button or, failing that, also moves focus down.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.belvaro;
using UnityEngine.EventSystems;

public class InputsManager : MonoBehaviour
{
    public TMP_InputField[] inputFields;
    public Button onEnterButton;
    /// <summary>
    /// Minimum number of seconds between two handled key presses.
    /// </summary>
    public float inputDelta = 0.5f;
    private float _inputStarted;

    public void FilterInput(TMP_InputField input)
    {
        // Newlines are removed.
        input.text = input.text.Replace("\n", string.Empty);
    }

    void Start()
    {
        if (inputFields != null)
            for (int i = 0; i < inputFields.Length; i++)
            {
                inputFields[i].onValidateInput += this.ValidateInput;
            }
    }

    void Update()
    {
        // GetKey stays true while a key is held, so without this gate a held key would act every
        // frame; with the default 0.5 it acts at most twice a second.
        if (Time.realtimeSinceStartup - _inputStarted < inputDelta)
            return;

        if (Input.GetKey(KeyCode.Tab))
        {
            QualeniaLogger.Log("Tab pressed " + Time.realtimeSinceStartup);

            _inputStarted = Time.realtimeSinceStartup;
               
            if (EventSystem.current.currentSelectedGameObject != null)
            {                
                var next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                if (next != null)
                {
                    next.Select();
                }
            }
        }

        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
        {
            QualeniaLogger.Log("Enter pressed " + Time.realtimeSinceStartup);

            _inputStarted = Time.realtimeSinceStartup;
                
            // The button only fires while it is interactable; otherwise Enter behaves like Tab.
            if (onEnterButton != null && onEnterButton.interactable)
            {
                onEnterButton.onClick.Invoke();
            }
            else if (EventSystem.current.currentSelectedGameObject != null)
            {       
                var next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                if (next != null)
                {
                    next.Select();
                }
            }
        }


    }

    /// <summary>
    /// Returning '\0' makes TextMeshPro drop the typed character, so tab and return never enter the
    /// text and are handled by Update instead.
    /// </summary>
    private char ValidateInput(string text, int charIndex, char addedChar)
    {
        if (addedChar == '\t') { return '\0'; }

        if (addedChar == '\r') { return '\0'; }

        if (addedChar == '\u010f') { return '\0'; }

        return addedChar;
    }
}
