/*
 * Declares an opponent-selection popup that adds nothing to PopupBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeSelectOpponentPopup : PopupBase {

}
