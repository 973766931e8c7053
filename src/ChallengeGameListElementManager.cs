using UnityEngine;

using TMPro;
using UnityEngine.UI;

using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using com.calvelor.engine;

/// <summary>
/// Empty component, kept only as a type for scene references.
/// </summary>
public class ChallengeGameListElementManager : MonoBehaviour {

}
