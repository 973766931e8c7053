// Stand-in for the game's server: the path of every call, the one place that names them (the
// client's WwwCall assets carry the same paths, relative to the ServerUrl address).
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Routes
    {
        public static void Map(WebApplication app, World w)
        {
            // Accounts and profile
            Json(app, w, "account/login", w.Login);
            Json(app, w, "account/create", w.CreateAccount);
            Json(app, w, "account/steamlogin", w.SteamLogin);
            Json(app, w, "account/steamlink", w.SteamLink);
            Page(app, w, "account/steampage", w.SteamCreatePage);
            Page(app, w, "account/steamcreate", w.SteamCreate);
            Json(app, w, "profile", w.GetProfile);

            // Decks
            Json(app, w, "decks/list", w.ListDecks);
            Json(app, w, "decks/save/constructed", r => w.SaveDeck(r, "constructed"));
            Json(app, w, "decks/save/sealed", r => w.SaveDeck(r, "sealed"));

            // Online games
            Json(app, w, "games/list", w.ListGames);
            Json(app, w, "games/moves", w.GameMoves);
            Json(app, w, "games/send", w.SendMove);
            Json(app, w, "games/report", r => w.Keep(r, "cheater report"));
            Json(app, w, "games/check", w.CheckGame);

            // Queues and challenges
            Json(app, w, "queues/join/async", r => w.JoinQueue(r, "async"));
            Json(app, w, "queues/join/realtime", r => w.JoinQueue(r, "realtime"));
            Json(app, w, "queues/leave", w.LeaveQueue);
            Json(app, w, "challenges/start", w.StartChallenge);
            Json(app, w, "challenges/accept", w.AcceptChallenge);
            Json(app, w, "challenges/reject", w.RejectChallenge);

            // Drafts: the draft screen's moves, then the older board screens' views of a draft
            Json(app, w, "drafts/data", w.DraftData);
            Json(app, w, "drafts/send", w.DraftSend);
            Json(app, w, "drafts/poll", w.DraftPoll);
            Json(app, w, "drafts/concede", w.DraftConcede);
            Json(app, w, "drafts/game", w.DraftGame);
            Json(app, w, "drafts/board/poll", w.BoardPoll);
            Json(app, w, "drafts/board/send", w.BoardSend);
            Json(app, w, "drafts/list", w.ListDrafts);
            Json(app, w, "drafts/cards", w.DraftCards);
            Json(app, w, "drafts/cards/save", w.SaveDraftCards);

            // UXML pages
            Page(app, w, "store/page", w.StorePage);
            Json(app, w, "store/steamtxn", w.SteamTxn);
            Page(app, w, "gems/page", w.GemsPage);
            Page(app, w, "tournaments/page", w.TournamentsPage);
            Page(app, w, "avatars/page", w.AvatarsPage);
            Page(app, w, "avatars/set", w.SetAvatar);
            Page(app, w, "playmats/page", w.PlaymatsPage);
            Page(app, w, "playmats/set", w.SetPlaymat);

            // The lobby's banners
            Json(app, w, "ads/list", w.ListAds);

            // What the client reports
            Json(app, w, "telemetry/trace", r => w.Keep(r, "trace"));
            Json(app, w, "bugreport", r => w.Keep(r, "bug report"));
            Json(app, w, "reports", w.Reports);
            Json(app, w, "json/save", r => w.Keep(r, "json"));
            Json(app, w, "push/register", r => w.Push(r, true));
            Json(app, w, "push/unregister", r => w.Push(r, false));

            // The outside services' stand-ins: the radar's announcements, the devices' push channels
            Json(app, w, "radar/announce", w.Announce);
            app.Map("/push/channel/{device}", w.Channels.ServeDevice);

            // Websocket channels
            app.Map("/ws", w.Channels.Serve);
        }

        /// <summary>
        /// GET or POST; the answer is {"result":"ok",...} or {"result":"err","message":...}.
        /// </summary>
        private static void Json(WebApplication app, World w, string path, Func<Request, JObject> handler)
        {
            app.MapMethods("/" + path, new[] { "GET", "POST" }, async context =>
            {
                var answer = await Answer(context, w, path, handler, e => new JObject { ["result"] = "err", ["message"] = e.Message });
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(answer.ToString(Formatting.None));
            });
        }

        private static void Page(WebApplication app, World w, string path, Func<Request, string> handler)
        {
            app.MapMethods("/" + path, new[] { "GET", "POST" }, async context =>
            {
                var page = await Answer(context, w, path, handler, e => "<uxml><text>" + System.Security.SecurityElement.Escape(e.Message) + "</text></uxml>");
                context.Response.ContentType = "text/xml";
                await context.Response.WriteAsync(page);
            });
        }

        private static async Task<T> Answer<T>(HttpContext context, World w, string path, Func<Request, T> handler, Func<Exception, T> error)
        {
            try
            {
                var request = await Request.Read(context, w);
                return w.Locked(() => handler(request));
            }
            catch (Exception e)
            {
                if (!(e is ServerError))
                {
                    Console.WriteLine("[{0}] {1}", path, e);
                }
                return error(e);
            }
        }
    }
}
