/*
 * Displays gameLog as a scrolling list. Init splits the text into records on "--" and "==", fills
 * one list element per record with that record's first non-empty line, and then scrolls to the
 * bottom-left after 0.1 seconds. gameLog must be assigned before InitPopup is called.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.belvaro;

public class GameLogPopup : PopupBase
{
	public TextMeshProUGUI title;
	public ScrollRect scrollList;
	public GameObject listHolder;
	public GameObject listElement;
	[HideInInspector]
	public string gameLog;
	private List<GameLogListElementManager> _logListElements;
	
	public override void InitPopup()
	{
		if (_logListElements == null)
		{
			_logListElements = new List<GameLogListElementManager>();
		}
		Init();
		PopupOpened();
	}
	
	public override void PopupOpened()
	{
	}

	public override void DoAction(string action)
	{
		if (!clickAllowed)
		{
			// Clicks are ignored while they are not yet allowed, and "close" is the only
			// recognized action.
			QualeniaLogger.LogWarning($"[{nameof(GameLogPopup)}] [{nameof(DoAction)}] clicking is not allowed yet");
			return;
		}
		switch (action.ToLower())
		{
			case "close":
				popupsManager.Close(this);
				break;
			default:
				QualeniaLogger.LogWarning($"[{nameof(GameLogPopup)}] [{nameof(DoAction)}] Action '{action}' is not allowed");
				break;
		}
	}

	private void Init()
	{
		var records = gameLog.Split(new string[] { "--", "==" }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < records.Length; i++)
		{
			InitLogLine(i, records[i]);
		}
		Invoke(nameof(UpdateScrollerPosition), 0.1f);
	}

	private void UpdateScrollerPosition()
	{
		scrollList.normalizedPosition = new Vector2(0, 0);
	}

	private void InitLogLine(int lineNum, string data)
	{
		// Elements persist between openings and are reused by index, so only the missing tail is
		// instantiated.
		if (_logListElements.Count <= lineNum)
		{
			AddListElement();
		}
		
		// Only the first non-empty line of each record is shown; an all-blank record shows empty
		// text.
		var strings = data.Split(new string[] { Environment.NewLine, "\n", "\r", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

		_logListElements[lineNum].title.text = strings.Length > 0 ? strings[0] : string.Empty;
	}

	private void AddListElement()
	{
		var element = Instantiate(listElement);
		element.transform.SetParent(listHolder.transform, false);
		var elementManager = element.GetComponent<GameLogListElementManager>();
		_logListElements.Add(elementManager);
		element.SetActive(true);
	}
}
