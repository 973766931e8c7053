/*
 * Backs the Steam account-creation screen: CreateAccount pushes it and hands the Steam auth ticket
 * to the instance found there. The UXML processor's events then let this class fill a hidden
 * ticket field and make the OK button close the screen. Update gives Tab navigation.
 */
using System;
using com.belvaro;
using UnityEngine;
using qualenia.cardsystem;

public class SteamCreateAccountV2 : MonoBehaviour
{
  [SerializeField] Nav2Screen _screen;
  [SerializeField] CreateAccountUxmlProcessor _uxmlProcessor;

  private Action<Nav2Screen> _onCreate;

  private string _authTicket;

  private const float InputDelta = 0.25f;

  private float _inputStarted;

  public static void CreateAccount(Nav2Screen screen, string authTicket)
  {
    screen.NavManager.PushScreen("SteamCreateAccount", scr =>
    {
      SteamCreateAccountV2 createAccount = FindObjectOfType<SteamCreateAccountV2>();
      createAccount._authTicket = authTicket;
    }, false);
  }

  void Awake()
  {
    _uxmlProcessor.AuthLoaded += FillAuthTicket;
    _uxmlProcessor.OkBtnLoaded += AddPopOnClick;
  }

  /// <summary>
  /// Puts the ticket in the field, then hides it (clear text, zero font size, zero scale) and
  /// disables it, so it holds the value without being seen or edited; it uses whatever _authTicket
  /// holds when the event fires.
  /// </summary>
  void FillAuthTicket(UnityEngine.UI.InputField inpField)
  {
    inpField.text = _authTicket;
    inpField.textComponent.color = Color.clear;
    inpField.textComponent.fontSize = 0;
    inpField.transform.localScale = Vector3.zero;
    inpField.interactable = false;
  }

  void AddPopOnClick(UnityEngine.UI.Button button)
  {
    // The pop is added as an extra listener, so any listeners already on the button still run.
    button.onClick.AddListener(_screen.PopScreen);
  }
  
  void Update()
  {
    if (Time.realtimeSinceStartup - _inputStarted < InputDelta)
    {
      return;
    }
    
    if (Input.GetKey(KeyCode.Tab))
    {
      QualeniaLogger.Log("Tab pressed " + Time.realtimeSinceStartup);
      _inputStarted = Time.realtimeSinceStartup;
      if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
      {
        var next = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnDown(); 
        // Skipping non-interactable targets keeps Tab from ever selecting the disabled ticket
        // field.
        if (next != null && next.interactable)
        {
          next.Select();
        }
      }
    }
  }
}
