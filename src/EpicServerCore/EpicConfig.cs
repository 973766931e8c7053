/*
 * Static game settings: the core version, game timeout, deck size limits, account links, the
 * network key, and three values read from Caching.globalCaching. All fields are public and
 * mutable, and they are set when the class is first initialized.
 */
using System;
using System.Security.Cryptography;

namespace EpicServerCore {
	public static class EpicConfig {
		public static int coreVersion = 29;
		public static int gameTimeoutHours = 48;
		public static int deckMinCardsQuatity = 30;
		public static int deckMaxOneCardQuatity = 3;

		/// <summary>
		/// Trim('^') removes the caret delimiters, leaving the text between them.
		/// </summary>
		public static string KSCreateAccountLink = "^https://accounts.example/Account/KSCreate^".Trim('^');
		public static string ForgotPasswordLink = "^https://accounts.example/Account/ForgotPassword^".Trim('^');

		/// <summary>
		/// The four key parts are parsed from trimmed literals when the class initializes.
		/// </summary>
		public static qualenia.Aes128Key networkKey = new qualenia.Aes128Key(
			int.Parse("^0^".Trim('^')),
			int.Parse("^0^".Trim('^')),
			int.Parse("^0^".Trim('^')),
			int.Parse("^0^".Trim('^'))
		);

		public static int freeDeckSlots = 4;
		/// <summary>
		/// The cache is read once during static initialization, so later changes to the cache are
		/// not reflected here.
		/// </summary>
		public static int deckNameMaxLength = Caching.globalCaching.get<int>(Caching.KeyIndex.deckNameMaxLength);
		public static float darkDraftTimer1 = Caching.globalCaching.get<float>(Caching.KeyIndex.darkDraftTimer1);
		public static float darkDraftTimer2 = Caching.globalCaching.get<float>(Caching.KeyIndex.darkDraftTimer2);
	}
}
