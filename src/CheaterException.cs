/*
 * Exception whose fixed message tells the player the current game will end.
 */
using System;

public class CheaterException : Exception {
	public CheaterException()
		: base("Something went wrong, and a report has been sent to the Epic team. This game will now end.") {
	}
}
