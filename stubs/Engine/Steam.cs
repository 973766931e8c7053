// Stand-in for Steamworks.NET and the Steam client, written from the project's calls. The client
// runs, signed in, only when GAME_STEAM_USER names its user; without it SteamManager.Initialized is
// false, no ticket is made and no callback fires. A ticket is the user's name (UTF-8), which the
// server stand-in reads back; callbacks are dispatched from SteamManager's Update, a later frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidPassword = 5,
        k_EResultLoggedInElsewhere = 6,
        k_EResultInvalidParam = 8,
        k_EResultBusy = 10,
        k_EResultInvalidState = 11,
        k_EResultAccessDenied = 15,
        k_EResultTimeout = 16
    }

    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket { m_HAuthTicket = 0 };

        public uint m_HAuthTicket;
    }

    public struct GetAuthSessionTicketResponse_t
    {
        public HAuthTicket m_hAuthTicket;
        public EResult m_eResult;
    }

    public static class SteamUser
    {
        static uint lastTicket;

        /// <summary>
        /// Writes a ticket naming the signed-in user; GetAuthSessionTicketResponse_t follows on a
        /// later frame. Without a Steam client no ticket is made.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            if (!SteamManager.Initialized)
            {
                return HAuthTicket.Invalid;
            }
            var ticket = Encoding.UTF8.GetBytes(SteamManager.UserName);
            Array.Copy(ticket, pTicket, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            var handle = new HAuthTicket { m_HAuthTicket = ++lastTicket };
            SteamAPI.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = handle, m_eResult = EResult.k_EResultOK });
            return handle;
        }
    }

    public static class SteamAPI
    {
        static readonly List<Action> pending = new List<Action>();

        internal static void Post<T>(T param) => pending.Add(() => Callback<T>.Dispatch(param));

        /// <summary>
        /// Hands what the client sent since the last call to the callbacks registered for it.
        /// </summary>
        public static void RunCallbacks()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var dispatch in due)
            {
                dispatch();
            }
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> registered = new List<Callback<T>>();

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            foreach (var callback in registered.ToArray())
            {
                callback.func(param);
            }
        }
    }
}

public class SteamManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// The Steam user the client is signed in as (stand-in only): GAME_STEAM_USER; none means no
    /// Steam client runs.
    /// </summary>
    public static string UserName = Environment.GetEnvironmentVariable("GAME_STEAM_USER");

    static SteamManager instance;

    /// <summary>
    /// True while a Steam client runs; the first call puts the manager, which runs the callbacks
    /// each frame, in the scenes kept across loads.
    /// </summary>
    public static bool Initialized
    {
        get
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return false;
            }
            if (!instance)
            {
                var go = new UnityEngine.GameObject("SteamManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<SteamManager>();
            }
            return true;
        }
    }

    void Update()
    {
        Steamworks.SteamAPI.RunCallbacks();
    }
}
