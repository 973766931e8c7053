/*
 * Tints card or player objects to show drag and drop states. Highlighting and muting first reset
 * the target to normal (black emission, white color) so tints don't add up, then set a grey
 * emission glow or a darker grey color. UpdateObjectColor uses the renderer on the card's
 * cardObject when the target is a known card, otherwise the renderer of a ViewPlayer on the
 * target. If neither is found, nothing changes.
 */
using UnityEngine;

public class ObjectHighlighter : MonoBehaviour
{
    public DragHandler dragAssignDamage;

    public void ResetNoDropObject()
    {
        // Clears any tint left on the last drag target recorded by dragAssignDamage.
        NormalObjectColor(dragAssignDamage.lastDragTarget);
    }
    public void HighLightObjectColor(GameObject targetObject)
    {
        NormalObjectColor(targetObject);
        Color color = new Color(0.3f, 0.3f, 0.3f);
        UpdateObjectColor(targetObject, "_EmissionColor", color);
    }

    public void MuteObjectColor(GameObject targetObject)
    {
        NormalObjectColor(targetObject);
        Color color = new Color(0.7f, 0.7f, 0.7f);
        UpdateObjectColor(targetObject, "_Color", color);
    }

    /// <summary>
    /// Set normal card color
    /// </summary>
    /// <param name="targetObject"></param>
    public void NormalObjectColor(GameObject targetObject)
    {
        Color color = new Color(0.0f, 0.0f, 0.0f); ;
        UpdateObjectColor(targetObject, "_EmissionColor", color);
        color = new Color(1f, 1f, 1f);
        UpdateObjectColor(targetObject, "_Color", color);
    }

    private void UpdateObjectColor(GameObject targetObject, string param, Color color)
    {

        var vc = Battleboard.Instance.GetViewCardByGameObject(targetObject);
        Renderer current = null;

        if (vc != null)
        {
            current = vc.cardObject.GetComponent<Renderer>();
        }

        if (current == null)
        {
            var vp = targetObject.GetComponent<ViewPlayer>();
            if (vp != null)
            {
                current = vp.gameObject.GetComponent<Renderer>();
            }
        }

        if (current != null)
        {
            // The emission keyword is enabled before every change so the shader uses the emission
            // color. Renderer.material gives this renderer its own material copy, so other objects
            // sharing the material are not tinted.
            current.material.EnableKeyword("_EMISSION");
            current.material.SetColor(param, color);
        }
    }

}
