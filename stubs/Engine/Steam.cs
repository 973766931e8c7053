// Stand-in for Steamworks.NET, written from the project's calls. No Steam client runs here:
// SteamManager.Initialized is false, tickets are invalid and callbacks never fire.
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
        public EResult m_eResult;
    }

    public static class SteamUser
    {
        // Without a Steam client no ticket is made.
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return HAuthTicket.Invalid;
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        // Kept, never called: no Steam client sends anything.
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }
}

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized => false;
}
