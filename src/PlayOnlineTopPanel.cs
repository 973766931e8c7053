/*
 * Top bar panel with a button and a title whose text can be set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayOnlineTopPanel : PanelBase {

  public TextMeshProUGUI title;
  public Button button;

  public void SetTitleText(string text) {
    title.text = text;
  }
}
