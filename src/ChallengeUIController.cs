/*
 * UI controller with a lazily found static instance and a method that pushes the profile screen
 * onto the navigation stack.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;

public class ChallengeUIController : BaseUIController {
  private static ChallengeUIController _instance;

  #region Static Members
  public static ChallengeUIController Instance {
    get {
      if (_instance == null) {
        _instance = FindObjectOfType<ChallengeUIController>();
      }
      return _instance;
    }
  }
  #endregion

  public void OpenProfileScreen() {
    navManager.PushScreen("ProfileScreen");
  }
}
