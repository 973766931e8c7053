/*
 * Switches a tab button between on, off and disabled looks by swapping its sprite and text colour.
 * On and off both keep the button clickable; disabled greys the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnlineTabButtonManager : MonoBehaviour {

  public Image buttonImage;
  public Button button;
  public TextMeshProUGUI text;

  public Color activeButtonTextColor;

  public Sprite OnSprite;
  public Sprite OffSprite;

  public void SetOn() {
    button.interactable = true;
    buttonImage.sprite = OnSprite;
    text.color = activeButtonTextColor;
  }
  public void SetOff() {
    button.interactable = true;
    buttonImage.sprite = OffSprite;
    text.color = activeButtonTextColor;
  }
  public void SetDisabled() {
    button.interactable = false;
    text.color = Color.gray;
    buttonImage.sprite = OffSprite;
  }
}
