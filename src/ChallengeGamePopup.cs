/*
 * Declares a popup type with no members beyond those PopupBase provides.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class ChallengeGamePopup : PopupBase {

}
