/*
 * When opened, shows the logged-in username and schedules AllowClick to run 0.1 seconds later.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoPanel : PanelBase {

  public TextMeshProUGUI playerName;

  public override void PanelOpened() {
    Logger.Log("[PanelOpened] gameObject.name = " + gameObject.name);

    Invoke("AllowClick", 0.1f);

    playerName.text = LoginInfo.Instance.Username;
  }
}
