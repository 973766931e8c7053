using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// No behaviour of its own; everything comes from PopupBase.
/// </summary>
public class GameTypePopup : PopupBase {

}
