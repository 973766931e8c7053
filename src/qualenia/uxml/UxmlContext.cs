/*
 * Holds what UXML generation draws on: prefabs by name, sprites and a click handler. UxmlForm
 * reads values back out of generated UI. On Awake the context adds each direct child GameObject as
 * a prefab named after it, and adds every UxmlCustomProcessor on its own GameObject as a
 * decorator. UxmlForm walks a tree depth-first, yielding name/value pairs for input fields,
 * dropdowns and toggles.
 */
namespace qualenia.uxml {
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable] public class UxmlPrefab {
	public String Name;
	public GameObject Prefab;
}

public class UxmlContext : MonoBehaviour {
	public Sprite DefaultSprite;
	public UxmlPrefab[] Prefabs;
	public Sprite[] Sprites;
    /// <summary>
    /// Defaults to Debug.Log, so click strings are only logged until a browser assigns its handler.
    /// </summary>
    public Action<String> ClickHandler = Debug.Log; // assigned by UxmlBrowser

    [NonSerialized]
    public UxmlCustomProcessor[] Decorators = new UxmlCustomProcessor[] {};

    IEnumerable<GameObject> GetChildren() {
        for (int i = 0; i < transform.childCount; ++i)
            yield return transform.GetChild(i).gameObject;
    }
    
    public void Awake() {
		// Children are appended after the Inspector-set prefabs, so a child whose name matches an
		// existing entry adds a second entry instead of replacing it.
		Prefabs = Prefabs.Concat(
			GetChildren().Select(g => new UxmlPrefab { Name = g.name, Prefab = g }))
		        .ToArray();
        Decorators = Decorators.Concat(gameObject.GetComponents<UxmlCustomProcessor>()).ToArray();
	}
}

public static class UxmlForm {
    static IEnumerable<GameObject> GetChildren(this GameObject target) {
        for (var i = 0; i < target.transform.childCount; ++i)
            yield return target.transform.GetChild(i).gameObject;
    }
    
    public static IEnumerable<KeyValuePair<String, String>> GetFormParameters
    	(GameObject target) {
        // An inactive object yields nothing and its children are not visited, so hidden parts of a
        // form are left out.
        if (!target.activeSelf)
            yield break;
        var inputField = target.GetComponent<UnityEngine.UI.InputField>();
        if (inputField != null)
            yield return new KeyValuePair<String,String>(inputField.name, inputField.text);
        var dropDown = target.GetComponent<UnityEngine.UI.Dropdown>();
        // A dropdown gives its selected index as text, such as "2", and a toggle gives "True" or
        // "False".
        if (dropDown != null)
            yield return new KeyValuePair<String,String>(dropDown.name, ""+dropDown.value);
        var toggle = target.GetComponent<UnityEngine.UI.Toggle>();
        if (toggle != null)
            yield return new KeyValuePair<String,String>(toggle.name, ""+toggle.isOn);
        foreach (var ch in target.GetChildren())
	        foreach (var kv in GetFormParameters(ch))
    	        yield return kv;
    }
}
}
