// Stand-in for the game's server: the UXML pages of the store, avatar, playmat, gems, tournaments
// and Steam account screens, and the lobby's banners.
using System.Linq;
using System.Security;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Pages in the client's UXML (qualenia.uxml.Uxml): an element per UI object, named after a
    /// prefab of the screen or text, button, input, image, panel; links in click attributes.
    /// </summary>
    public partial class World
    {
        // The expansions on sale; the Steam ids are not known to this server.
        private static readonly string[] Expansions = { "CoreSet", "Tyrants", "Uprising" };

        private static string X(string s) => SecurityElement.Escape(s ?? string.Empty);

        private static string Page(params string[] elements) => "<uxml>\n" + string.Join("\n", elements) + "\n</uxml>";

        // A page's Back button, with the link that goes back ("popscreen2" on the newer screens).
        private static string BackButton(string link) => $"  <button name=\"Back\" click=\"{link}\">Back</button>";

        /// <summary>
        /// One storeitem element per expansion (the store screen's prefab of that name). No billing
        /// runs here, so nothing is ever bought: isowned is true only for what the account holds.
        /// Shown on a screen of the older stack ("stack=old"), its Back is that stack's link.
        /// </summary>
        public string StorePage(Request r)
        {
            var a = Need(r);
            var back = r.Field("stack") == "old" ? "popscreen" : "popscreen2";
            var items = Expansions.Select(e =>
                $"  <storeitem name=\"{X(e)}\" enumid=\"{X(e)}\" titlename=\"{X(e)}\" description=\"The {X(e)} expansion\" steamprice=\"\" googleid=\"{X(e.ToLowerInvariant())}\" appleid=\"{X(e.ToLowerInvariant())}\" steamappid=\"0\" purchaseid=\"{X(e.ToLowerInvariant())}\" isowned=\"{(a.Purchases.Contains(e) ? "true" : "false")}\" steamsyncurl=\"{X(r.BaseUrl)}store/steamtxn\" />");
            return Page(new[] { "  <text>Expansions</text>" }.Concat(items).Concat(new[] { BackButton(back) }).ToArray());
        }

        public JObject SteamTxn(Request r)
        {
            Need(r);
            throw new ServerError("The purchase was not completed: no Steam billing here");
        }

        public string GemsPage(Request r)
        {
            var a = Need(r);
            return Page($"  <text>You have {a.Gems} gems</text>", "  <text>Gems can't be bought here</text>", BackButton("popscreen2"));
        }

        /// <summary>
        /// The tournaments running: this server runs none (none of its games is a tournament game).
        /// </summary>
        public string TournamentsPage(Request r)
        {
            Need(r);
            return Page("  <text>Tournaments</text>", "  <text>No tournament is running now.</text>", BackButton("popscreen2"));
        }

        /// <summary>
        /// The ads the lobby's banner shows in turn: each a title and description (or an image
        /// from the client's Resources) and its link; "#tournaments" opens a screen of the game.
        /// </summary>
        private static readonly object[] Ads = { new { url = "#tournaments", title = "Tournaments", description = "Weekly cups: climb the ladder" } };

        public JObject ListAds(Request r) => Ok(new { ads = Ads });

        public string AvatarsPage(Request r) => ChoicePage(r, "Avatars", "avatars", Need(r).Avatar, "MurderousNecromancer");

        public string PlaymatsPage(Request r) => ChoicePage(r, "Playmats", "playmats", Need(r).Playmat, "good1");

        /// <summary>
        /// A button per avatar or playmat; clicking one posts the choice and shows the page again.
        /// </summary>
        private string ChoicePage(Request r, string folder, string path, string current, string fallback)
        {
            var buttons = ResourceNames(folder, fallback).Select(n =>
                $"  <button name=\"{X(n)}\" image=\"{X(folder + "/" + n)}\" click=\"postempty:{X(r.BaseUrl + path + "/set?name=" + n)}\">{X(n == current ? n + " (chosen)" : n)}</button>");
            return Page(new[] { $"  <text>{folder}</text>" }.Concat(buttons).Concat(new[] { BackButton("popscreen2") }).ToArray());
        }

        public string SetAvatar(Request r)
        {
            Need(r).Avatar = r.Field("name") ?? r.User.Avatar;
            return AvatarsPage(r);
        }

        public string SetPlaymat(Request r)
        {
            Need(r).Playmat = r.Field("name") ?? r.User.Playmat;
            return PlaymatsPage(r);
        }

        /// <summary>
        /// The Steam account form; the screen puts the player's ticket into steamauthticket.
        /// </summary>
        public string SteamCreatePage(Request r)
        {
            return Page(
                "  <text>Create an account</text>",
                "  <input name=\"username\" />",
                "  <input name=\"password\" />",
                "  <input name=\"email\" />",
                "  <input name=\"steamauthticket\" />",
                $"  <button name=\"okbutton\" click=\"post:{X(r.BaseUrl)}account/steamcreate\">OK</button>");
        }

        /// <summary>
        /// Creates the account of the form, linked to the Steam user its ticket names.
        /// </summary>
        public string SteamCreate(Request r)
        {
            var steamUser = SteamUserOf(r.Field("steamauthticket"));
            var account = NewAccount(r);
            Link(account, steamUser);
            return Page($"  <text>{X(account.Name)} is created and linked to Steam user {X(steamUser)}.</text>", BackButton("popscreen2"));
        }
    }
}
