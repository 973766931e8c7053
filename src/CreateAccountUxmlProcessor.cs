/*
 * Watches UXML element processing and raises AuthLoaded for an InputField whose element name is
 * "steamauthticket", and OkBtnLoaded for a Button named "okbutton". Names are compared
 * case-insensitively, and listeners receive the component itself.
 */
using System;
using UnityEngine;

using System.Xml;
using UnityEngine.UI;
using qualenia.uxml;

public class CreateAccountUxmlProcessor : UxmlCustomProcessor
{
  public event Action<InputField> AuthLoaded;
  public event Action<Button> OkBtnLoaded;
  public override void ProcessElement(UxmlContext ctx, GameObject go, XmlElement el)
  {
    Uxml.WithComponent<InputField>(go, inpField =>
    {
      if (Uxml.GetAttr(el, "name", "").ToLower() == "steamauthticket") AuthLoaded?.Invoke(inpField);
    });
    Uxml.WithComponent<Button>(go, btn =>
    {
      if (Uxml.GetAttr(el, "name", "").ToLower() == "okbutton") OkBtnLoaded?.Invoke(btn);
    });
  }
}
