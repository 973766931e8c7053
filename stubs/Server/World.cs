// Stand-in for the game's server: the accounts, decks, games, drafts, queues and challenges it was
// sent, kept in memory, and the answers made from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using qualenia;
using TeltaFen.Services;

namespace GameServer
{
    public partial class World
    {
        // The client's network key, as EpicConfig holds it; each game and draft salts it with its id.
        private static readonly Aes128Key NetworkKey = new Aes128Key(0, 0, 0, 0);

        private readonly object _lock = new object();
        private readonly IUserTokenService _tokens = new UserTokenService(UserTokenService.GenerateKey());
        private readonly HashSet<string> _developers;
        private readonly string _resources;
        private readonly Random _random = new Random();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<JObject> _traces = new List<JObject>();
        private int _nextId = 1;

        public World(IEnumerable<string> developers, string resources)
        {
            _developers = new HashSet<string>(developers, StringComparer.OrdinalIgnoreCase);
            _resources = resources;
            Channels = new Channels(this);
        }

        public Channels Channels { get; private set; }

        /// <summary>
        /// Every answer is built under one lock, so requests see each other's changes whole.
        /// </summary>
        public T Locked<T>(Func<T> f)
        {
            lock (_lock)
            {
                return f();
            }
        }

        public Account UserOfToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            var user = _tokens.VerifyUserToken(token);
            lock (_lock)
            {
                return user == null ? null : _accounts.FirstOrDefault(a => a.Id == user.Id);
            }
        }

        public static Aes128Key KeyOf(int id) => NetworkKey.Salt(id);

        public static string Encrypt(int id, object value) => AesUtils.EncodeAesString(KeyOf(id), value is string s ? s : JsonConvert.SerializeObject(value)).ToString();

        public static string Decrypt(int id, string data)
        {
            var text = AesUtils.DecodeAes128String(data, KeyOf(id));
            if (text.IsException)
            {
                throw new ServerError("Cannot read the payload: " + text.Exception.Message);
            }
            return text.Value;
        }

        public static JObject Ok(object fields = null)
        {
            var answer = fields == null ? new JObject() : JObject.FromObject(fields);
            answer.AddFirst(new JProperty("result", "ok"));
            return answer;
        }

        private int NewId() => _nextId++;

        private static Account Need(Request r)
        {
            if (r.User == null)
            {
                throw new ServerError("Not logged in");
            }
            return r.User;
        }

        private Account AccountNamed(string name) =>
            _accounts.FirstOrDefault(a => string.Equals(a.Name, (name ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));

        // ---- accounts ----

        public JObject CreateAccount(Request r) => Ok(new { id = NewAccount(r).Id });

        private Account NewAccount(Request r)
        {
            var name = (r.Field("username") ?? string.Empty).Trim();
            var password = r.Field("password") ?? string.Empty;
            if (name.Length == 0 || password.Length == 0)
            {
                throw new ServerError("Username and password are required");
            }
            if (AccountNamed(name) != null)
            {
                throw new ServerError("This username is taken");
            }
            var account = new Account { Id = NewId(), Name = name, Password = password, Email = r.Field("email"), IsDeveloper = _developers.Contains(name) };
            _accounts.Add(account);
            return account;
        }

        public JObject Login(Request r) => LoggedIn(Checked(r));

        private Account Checked(Request r)
        {
            var account = AccountNamed(r.Field("username"));
            if (account == null || account.Password != (r.Field("password") ?? string.Empty))
            {
                throw new ServerError("Wrong username or password");
            }
            return account;
        }

        private JObject LoggedIn(Account account)
        {
            var login = new JObject
            {
                ["id"] = account.Id.ToString(),
                ["name"] = account.Name,
                ["token2"] = _tokens.ComputeUserToken(new UserToken { Id = account.Id, UserName = account.Name, Role = account.IsDeveloper ? "developer" : "player" }),
                ["purchases"] = new JArray(account.Purchases)
            };
            // The client takes any isdeveloper entry, even false, as developer access.
            if (account.IsDeveloper)
            {
                login["isdeveloper"] = true;
            }
            return Ok(new { login, profile = Profile(account) });
        }

        /// <summary>
        /// The Steam user a ticket names (the Steam stand-in's tickets carry the user's name).
        /// </summary>
        private static string SteamUserOf(string ticket)
        {
            try
            {
                var user = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ticket ?? string.Empty));
                if (user.Length > 0)
                {
                    return user;
                }
            }
            catch (FormatException)
            {
            }
            throw new ServerError("Invalid Steam ticket");
        }

        public JObject SteamLogin(Request r)
        {
            var steamUser = SteamUserOf(r.Field("authTicket"));
            var account = _accounts.FirstOrDefault(a => a.SteamUser == steamUser);
            if (account == null)
            {
                throw new ServerError("No account is linked to this Steam user: link one or create one");
            }
            return LoggedIn(account);
        }

        public JObject SteamLink(Request r)
        {
            var steamUser = SteamUserOf(r.Field("authTicket"));
            var account = Checked(r);
            Link(account, steamUser);
            return LoggedIn(account);
        }

        /// <summary>
        /// A Steam user is linked to one account at a time.
        /// </summary>
        private void Link(Account account, string steamUser)
        {
            foreach (var a in _accounts.Where(a => a.SteamUser == steamUser))
            {
                a.SteamUser = null;
            }
            account.SteamUser = steamUser;
        }

        public JObject GetProfile(Request r) => Ok(new { profile = Profile(Need(r)) });

        /// <summary>
        /// Levels count a mode's won games, streaks its wins since the last loss.
        /// </summary>
        private JObject Profile(Account a)
        {
            var finished = _games.Where(g => g.Finished && g.IndexOf(a) > 0).OrderBy(g => g.LastUpdate).ToList();
            int Wins(string type) => finished.Count(g => g.GameType == type && g.WinnerIdx == g.IndexOf(a));
            int Streak(string type) => finished.Where(g => g.GameType == type).Reverse().TakeWhile(g => g.WinnerIdx == g.IndexOf(a)).Count();
            return new JObject
            {
                ["UserId"] = a.Id,
                ["UserName"] = a.Name,
                ["UserAvatar"] = a.Avatar,
                ["UserPlaymat"] = a.Playmat,
                ["DraftLevel"] = Wins("darkdraft"),
                ["DraftStreak"] = Streak("darkdraft"),
                ["ConstructedLevel"] = Wins("constructed"),
                ["ConstructedStreak"] = Streak("constructed"),
                ["RandomLevel"] = Wins("random30"),
                ["RandomStreak"] = Streak("random30"),
                ["GemsCount"] = a.Gems
            };
        }

        // ---- decks ----

        public JObject ListDecks(Request r)
        {
            var a = Need(r);
            var type = (r.Field("decktype") ?? "constructed").ToLowerInvariant();
            var decks = a.Decks.Values.Where(d => d.Type == type).OrderBy(d => d.Slot).Select(d => new JObject
            {
                ["slotnumber"] = d.Slot,
                ["name"] = d.Name,
                ["decktype"] = d.Type,
                ["cards"] = d.Cards,
                ["editable"] = true,
                ["deckid"] = a.Id + "-" + d.Type + "-" + d.Slot
            });
            return Ok(new { decklist = new JArray(decks) });
        }

        public JObject SaveDeck(Request r, string type)
        {
            var a = Need(r);
            var slot = r.IntField("deckslotid");
            a.Decks[(type, slot)] = new DeckSlot { Type = type, Slot = slot, Name = r.Field("deckname"), Cards = r.Field("deckcards") ?? "{\"Items\":[]}" };
            return Ok();
        }

        // ---- what the client reports ----

        public JObject Keep(Request r, string kind)
        {
            var record = new JObject { ["kind"] = kind, ["user"] = r.User?.Name, ["time"] = DateTime.UtcNow.ToString("o") };
            foreach (var f in r.Fields)
            {
                record[f.Key] = f.Value;
            }
            if (r.Json != null)
            {
                record["json"] = r.Json;
            }
            _traces.Add(record);
            Console.WriteLine("[{0}] {1}", kind, r.Field("message") ?? r.Field("storagepurpose") ?? r.Field("description") ?? string.Empty);
            return Ok();
        }

        /// <summary>
        /// What the client reported, of the kind asked for ("bug report", "trace", ...), oldest first.
        /// </summary>
        public JObject Reports(Request r)
        {
            return Ok(new { reports = _traces.Where(t => (string)t["kind"] == r.Field("kind")) });
        }

        public JObject Push(Request r, bool register)
        {
            var a = Need(r);
            var token = (r.Field("platform") ?? string.Empty) + ":" + (r.Field("token") ?? string.Empty);
            a.PushTokens.Remove(token);
            if (register)
            {
                a.PushTokens.Add(token);
            }
            return Ok();
        }

        // ---- card data the games are dealt from ----

        private List<string> _cardIds;

        private List<string> CardIds()
        {
            if (_cardIds == null)
            {
                var cards = JArray.Parse(File.ReadAllText(Path.Combine(_resources, "CardsDb.txt")));
                _cardIds = cards.Select(c => c["StringId"].Value<string>()).ToList();
            }
            return _cardIds;
        }

        private List<string> RandomCards(int count) => CardIds().OrderBy(_ => _random.Next()).Take(count).ToList();

        private static string DeckJson(IEnumerable<string> cards) =>
            JsonConvert.SerializeObject(new { Items = cards.Select(c => new { Name = c, Count = 1 }) });

        private static readonly string[] BeginnerDecks = { "good", "evil", "sage", "wild" };

        /// <summary>
        /// The deck a player brings to a game of this type: a starter deck by number, a saved deck
        /// by slot, or 30 random cards.
        /// </summary>
        private string DeckFor(Account a, string gameType, int slot)
        {
            switch (gameType)
            {
                case "beginner":
                    var name = BeginnerDecks[slot >= 0 && slot < BeginnerDecks.Length ? slot : 0];
                    return File.ReadAllText(Path.Combine(_resources, "Decks", "beginner_" + name + ".txt"));
                case "constructed":
                case "sealed":
                    DeckSlot deck;
                    if (!a.Decks.TryGetValue((gameType, slot), out deck))
                    {
                        throw new ServerError(a.Name + " has no " + gameType + " deck in slot " + slot);
                    }
                    return deck.Cards;
                case "random30":
                    return DeckJson(RandomCards(30));
                default:
                    throw new ServerError("Unknown game type " + gameType);
            }
        }

        private IEnumerable<string> ResourceNames(string folder, string fallback)
        {
            var dir = Path.Combine(_resources, folder);
            var names = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n).ToList() : new List<string>();
            return names.Count > 0 ? names : new List<string> { fallback };
        }
    }
}
