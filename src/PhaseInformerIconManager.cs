/*
 * Switches one phase icon between lit and dimmed. Enable sets the on holder sprite and an opaque
 * dark icon tint; Disable sets the off sprite and a half-transparent grey tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhaseInformerIconManager : MonoBehaviour
{
    public Image holderImage;
    public Image iconImage;

    public Sprite holderOffSprite;
    public Sprite holderOnSprite;

	void Start () {
		
	}

    public void Enable()
    {
        holderImage.sprite = holderOnSprite;
        iconImage.color = new Color(0.18f, 0.117f, 0.019f, 1f);
    }

    public void Disable()
    {
        holderImage.sprite = holderOffSprite;
        iconImage.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }
}
