/*
 * Builds Unity UI under _target from UXML markup fetched from a URL or given as text. Loading runs
 * as a coroutine. It gets the text, downloads each http(s) image the markup names that is not yet
 * cached on disk, then passes the text to LoadDocument. LoadDocument clears _target and generates
 * the new objects between the context's decorator passes. Download and parse failures, and
 * exceptions in LoadDocument, replace the UI with a status message. Clicks in the generated UI
 * come back through HandleClicks, which runs built-in commands and forwards anything else.
 */
namespace qualenia.uxml {
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using com.belvaro;
using qualenia.Functional;

public class UxmlBrowser : MonoBehaviour {
	
	[Header("Startup")]
	public String _startUrl;
	[TextArea(3, 20)]
	public String _startContent;
	public bool _forceStartContent;

	[Header ("UXML")] 
	public GameObject _target;
	public UxmlContext _context;
	public WwwCallSettings CallSettings;

	[Header ("Loading")] 
	public CanvasGroup _loadCanvasGroup;
	public GameObject _loadIndicator;
	
	[Header ("Status")]
	public Text _statusText;
	public GameObject _statusObject;

	public Action<String> ClickHandler;

	[Serializable] class StringEvent : UnityEvent<String> {}
	/// <summary>
	/// Inspector-wired counterpart of ClickHandler; both receive every click string that matches no
	/// built-in command.
	/// </summary>
	[SerializeField] StringEvent ClickHandlerEvent;
	
	/// <summary>
	/// With CallSettings set, PreCall fills a header dictionary sent with the request. Null
	/// postData keeps the request a GET, while any body makes it a POST.
	/// </summary>
	public WWW CreateWWW(String url, byte[] postData = null) {
		if (CallSettings != null) {
			var headers = new Dictionary<String, String>();
			CallSettings.PreCall(null, headers, url);
			return new WWW(url, postData, headers);
		}
		return new WWW(url);
	}

	public void LoadUrl(String url) {
		StartCoroutine(Load(CreateWWW(url)));
	}
	
	public void LoadText(String text) {
		StartCoroutine(Load(text));
	}
	
	/// <summary>
	/// A start URL wins over _startContent unless _forceStartContent is set. With neither a URL nor
	/// content, nothing loads.
	/// </summary>
	public void Start() {
		HideError();
		if (!String.IsNullOrEmpty(_startUrl) && !_forceStartContent) {
			// In the matched branch, a _startUrl not starting with "http" gets c.GetServerUrl()
			// prepended, so "/news" becomes the server URL plus "/news". The other branch uses
			// _startUrl as is.
			LoadUrl(
				Option.Some(CallSettings)
				.Match(
					(c) => _startUrl.StartsWith("http") ? _startUrl : c.GetServerUrl() + _startUrl, 
					() => _startUrl			
					)
			);
			return;
		} else if (!String.IsNullOrEmpty(_startContent)) {
			LoadText(_startContent);
		}
	}

	/// <summary>
	/// Destroy only takes effect at the end of the frame, so indexing children while destroying
	/// them still works. DetachChildren removes them from the hierarchy at once, so the newly
	/// generated UI does not sit beside them.
	/// </summary>
	static void DeleteChildren(GameObject parent) {
		for (var i = 0; i < parent.transform.childCount; ++i)
			Destroy(parent.transform.GetChild(i).gameObject);
		parent.transform.DetachChildren();
	}

	/// <summary>
	/// A string containing '|' is split and each piece is handled in order, so
	/// "log:saved|popscreen" logs and then pops the screen. An empty piece, as in "a|", reaches the
	/// click handlers as "". For each command, the payload is the text after its prefix.
	/// </summary>
	void HandleClicks(String s) {
		var ss = s.Split(new char[] {'|'});
		if (ss.Count() > 1) {
			ss.ToList().ForEach(e => HandleClicks(e));
		} else if (s.StartsWith("go:")) {
			QualeniaLogger.Log("Link clicked: {0}", s.Substring(3));
			LoadUrl(s.Substring(3));
		} else if (s.StartsWith("post:")) {
			// Collects every active input field, dropdown and toggle under _target by object name,
			// posts them to the URL after "post:", and loads the response as the new page.
			var form = new WWWForm();
			foreach (var kv in UxmlForm.GetFormParameters(_target)) {
				form.AddField(kv.Key, kv.Value);
				Debug.Log(kv.Key+"="+kv.Value);
			}
			var www = CreateWWW(s.Substring(5), form.data);
			QualeniaLogger.Log("Link clicked: {0}", www.url);
			StartCoroutine(Load(www));
		} else if (s.StartsWith("postempty:")) {
			// A non-empty body is passed so the request goes out as a POST that carries no form
			// fields.
			var www = CreateWWW(s.Substring(10), new byte[] {0x41});
			StartCoroutine(Load(www));
		} else if (s == "popscreen") {
			// popscreen and popandpush: both act on the first UiScreen found in the scene.
			// popandpush: pushes the screen named after its prefix with an empty Hashtable.
			Option.Some( FindObjectOfType<UiScreen>() )
				.MatchAction( (screen) => screen.PopScreen() );
		} else if (s.StartsWith("popandpush:")) {
			Option.Some( FindObjectOfType<UiScreen>() )
				.MatchAction( (screen) => screen.navManager.PopAndPushScreen(s.Substring(11), new Hashtable(), 1) );
		} else if (s.StartsWith("log:")) {
			QualeniaLogger.Log(s.Substring(4));
		} else if (s.StartsWith("url:")) {
			// url: hands the address to Application.OpenURL instead of loading it into this
			// browser.
			Application.OpenURL(s.Substring(4));
		} else {
			if (ClickHandler != null)
				ClickHandler(s);
			if (ClickHandlerEvent != null)
				ClickHandlerEvent.Invoke(s);
		}
	}
	
	/// <summary>
	/// Clears and hides the generated UI so only the message shows. HideError does not reactivate
	/// _target; LoadDocument does.
	/// </summary>
	void ShowError(String msg) {
		_statusObject.SetActive(true);
		_statusText.text = msg;
		DeleteChildren(_target);
		_target.SetActive(false);
	}
	
	void HideError() {
		_statusText.text = string.Empty;
		_statusObject.SetActive(false);
	}
	
	/// <summary>
	/// While loading, the optional canvas group stops taking input and the optional indicator
	/// shows. Either may be left unassigned.
	/// </summary>
	void SetLoading(bool f) {
		if (_loadCanvasGroup != null)
			_loadCanvasGroup.interactable = !f;
		if (_loadIndicator != null)
			_loadIndicator.SetActive(f);
	}
	
	IEnumerator Load(WWW www) {
		HideError();
		SetLoading(true);
		// Waits for the download to finish. A non-empty error string ends loading and shows that
		// error.
		yield return www;
		if (!String.IsNullOrEmpty(www.error)) {
			SetLoading(false);
			ShowError(www.error);
		} else {
			// The markup is parsed here only to find image links, and LoadDocument parses the same
			// text again.
			var xmldoc = new XmlDocument();
			// Malformed XML ends loading and shows the parse error.
			try {
				xmldoc.LoadXml(www.text);
			} catch (XmlException exc) {
				SetLoading(false);
				ShowError(exc.Message);
				yield break;
			}
			// Images download one at a time, skipping any already on disk. The first failure
			// aborts the page, but images fetched before it stay cached.
			foreach (var image in _context.ParseImageLinks(xmldoc.DocumentElement))
                if (!_context.IsImageCached(image)) {
                    var loadwww = new WWW(image);
                    yield return loadwww;
                    if (!String.IsNullOrEmpty(loadwww.error)) {
                        SetLoading(false);
                        ShowError(loadwww.error);
                        yield break;
                    }
                    _context.CacheImage(image, loadwww.bytes);
                }
			SetLoading(false);
			LoadDocument(www.text);
		}
	}

	/// <summary>
	/// Same image pass as the WWW overload, but on text already in hand, so there is no download
	/// wait before parsing.
	/// </summary>
	IEnumerator Load(String text) {
		HideError();
		SetLoading(true);
		var xmldoc = new XmlDocument();
		xmldoc.LoadXml(text);
		foreach (var image in _context.ParseImageLinks(xmldoc.DocumentElement))
    		if (!_context.IsImageCached(image)) {
    			var www = new WWW(image);
    			yield return www;
    			if (!String.IsNullOrEmpty(www.error)) {
    				SetLoading(false);
    				ShowError(www.error);
                    yield break;
    			}
    			_context.CacheImage(image, www.bytes);     
    		}
        SetLoading(false);
        LoadDocument(text);
	}
	
	/// <summary>
	/// The old UI is only replaced after a successful parse. Children of _target are cleared,
	/// clicks are routed here, decorators preprocess, Uxml.Generate builds, and decorators
	/// postprocess. Any exception instead shows its message, and ShowError clears _target.
	/// </summary>
	public void LoadDocument(String text) {
		HideError();
		SetLoading(false);
		try {
			var xmldoc = new XmlDocument();
			xmldoc.LoadXml(text);
			DeleteChildren(_target);
            // Set on every load so clicks from the generated objects come back into HandleClicks.
            _context.ClickHandler = HandleClicks;
            foreach (var custom in _context.Decorators)
                custom.PreprocessUxml(_context, xmldoc.DocumentElement);
			Uxml.Generate(_context, xmldoc.DocumentElement, _target);
            foreach (var custom in _context.Decorators)
                custom.PostprocessUxml(_context, xmldoc.DocumentElement);
            _target.SetActive(true);
		} catch (Exception exc) {
			Debug.LogError(exc);
			ShowError(exc.Message);
		}
	}
}

}
