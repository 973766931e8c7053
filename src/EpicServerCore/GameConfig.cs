/*
 * Chooses per-game settings by game type and keeps the supplied XML loader on each config.
 * Asynchronous and campaign games get AutoPass set to true. Realtime, AI and any other type leave
 * it false.
 */
using System;
using System.Reflection;

namespace EpicServerCore {
	[Serializable]
	[Obfuscation(Exclude = false, ApplyToMembers = true)]
	public class GameConfig {
		public bool AutoPass;
		public readonly IXmlLoader XmlLoader;

		public GameConfig(IXmlLoader xmlLoader) {
			XmlLoader = xmlLoader;
		}

		public static GameConfig GetConfig(GameType gameType, IXmlLoader xmlLoader) {
			switch(gameType) {
				case GameType.Asynchronous:
				case GameType.Campaign:
					return new GameConfig(xmlLoader) { AutoPass = true };
				case GameType.Realtime:
				case GameType.AI:
					return new GameConfig(xmlLoader);
				default:
					return new GameConfig(xmlLoader);
			}
		}
	}
}
