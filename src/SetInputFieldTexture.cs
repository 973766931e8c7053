/*
 * After waiting one frame, finds the input field's caret child, named after the field plus " Input
 * Caret", and gives its CanvasRenderer the default UI material with a white texture; the field
 * falls back to this object's own TMP_InputField.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class SetInputFieldTexture : UIBehaviour
{
    public TMP_InputField inputField;

    IEnumerator Start()
    {
        yield return null;
        if (inputField == null)
        {
            inputField = GetComponent<TMP_InputField>();
        }

        if (inputField != null)
        {
            Transform caretGO = inputField.transform.Find(inputField.transform.name + " Input Caret");
            caretGO.GetComponent<CanvasRenderer>().SetMaterial(Graphic.defaultGraphicMaterial, Texture2D.whiteTexture);
            Debug.Log("[SetInputFieldTexture] caretGO = " + caretGO);
        }
    }
}
