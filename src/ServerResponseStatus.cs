/// <summary>
/// Internal enum for a server response: OK or a Steam error.
/// </summary>
enum ServerResponseStatus
{
	OK,
	SteamError
}
