/*
 * Looks up display descriptions of phases by key from a lazily loaded dictionary. The first call
 * fills it by parsing the PhasesDescriptions text from the loader as a JSON object of string
 * values. A missing key logs a warning and returns the key itself.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EpicServerCore
{
	public static class PhaseDescription
	{
		private static Dictionary<string, string> _pasesDescriptions;

		public static string GetPhaseDescription(string key, IXmlLoader loader)
		{
			if (_pasesDescriptions == null)
			{
				InitPhasesDescriptions(loader);
			}

			if (_pasesDescriptions != null && _pasesDescriptions.ContainsKey(key))
				return _pasesDescriptions[key];

			com.belvaro.QualeniaLogger.LogWarning("[GetPhaseDescription] key '" + key + "' is not found in _pasesDescriptions");
			return key;
		}

		public static void InitPhasesDescriptions(IXmlLoader loader)
		{
			_pasesDescriptions = new Dictionary<string, string>();
			var pasesDescriptionsTxt = loader.LoadTxt("PhasesDescriptions");
			JObject obj = JObject.Parse(pasesDescriptionsTxt);
			foreach (var phaseEntry in obj)
			{
				_pasesDescriptions[phaseEntry.Key] = phaseEntry.Value.ToObject<string>();
			}
		}
	}
}
