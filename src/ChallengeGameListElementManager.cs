/*
 * Empty component class with no fields, methods or behaviour of its own.
 */
using UnityEngine;

using UnityEngine.UI;

using Newtonsoft.Json.Linq;

public class ChallengeGameListElementManager : MonoBehaviour {

}
