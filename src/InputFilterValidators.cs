/*
 * Declares a delegate and an interface that validate an object; the interface also gives a help
 * message.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;

public delegate bool InputFilterValidatorDelegate(object data);

public interface ITutorialInputValidator {
	string HelpMessage {get;}
	bool Validate(object data);
}
