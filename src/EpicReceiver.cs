/*
 * Receives game moves over a websocket, decrypts each one with the network key salted by the
 * current game id, parses it into a NetworkResponse and queues it until Receive drains the queue.
 * Status follows events: a connection or a parsed message gives Done, a disconnect or error gives
 * InProgress, and a failed decrypt or parse gives FatalError.
 */
using EpicServerCore;
using Newtonsoft.Json;
using Qualenia.Object;
using com.belvaro;
using com.belvaro.rtnetwork;
using qualenia.Functional;

public class EpicReceiver : WebSocketConnector, IReceiver
{
    public EpicReceiver()
    {
    }

    private readonly QualeniaLog mLog = QualeniaLogger.GetLog("EpicReceiver");

    private NetworkStatus _status;
    public NetworkStatus Status
    {
        get { return _status; }
        private set
        {
            _status = value;
        }
    }

    /// <summary>
    /// Registers the callbacks; until this runs, incoming messages reach neither the buffer nor
    /// Status.
    /// </summary>
    void Start()
    {
        onMessage.AddListener(OnMessageCallback);
        onConnected.AddListener(OnConnectedCallback);
        onDisconnected.AddListener(OnConnectionProblem);
        onError.AddListener(OnConnectionProblem);
    }

    public void OpenConnection(string url)
    {
        Connect(url);
    }

    /// <summary>
    /// Hands each buffered response out once by copying and then clearing; returns null, not an
    /// empty array, when nothing is waiting.
    /// </summary>
    public NetworkResponse[] Receive()
    {
        if (_messagesBuffer.Count > 0)
        {
            var res = _messagesBuffer.ToArray();
            _messagesBuffer.Clear();
            return res;
        }

        return null;
    }

    // event
    private void OnConnectedCallback()
    {
        _status = NetworkStatus.Done;
    }

    private void OnMessageCallback(string data)
    {
        mLog.Log(">>>"+data);

        // The board's game id text must be numeric or int.Parse throws; it salts the key the same
        // way EpicSender does.
        var gameId = int.Parse(NetworkBattleBoard.Instance.GetGameId());
        NetworkHelpers
            .DecryptAes(data, EpicConfig.networkKey.Salt(gameId))
            .SelectMany(
                ParseResult,
                (dec, res) => { return res; }
            )
            .MatchAction(
                res =>
                {
                    _messagesBuffer.Add(res);
                    _status = NetworkStatus.Done;
                },
                ex =>
                {
                    mLog.LogException(ex);

                    FatalErrorCallback();
                }
            );
    }

    private void OnConnectionProblem()
    {
        _status = NetworkStatus.InProgress;
    }

    private void FatalErrorCallback()
    {
        _status = NetworkStatus.FatalError;
    }

    // pure
    private static Exceptional<NetworkResponse> ParseResult(string data)
    {
        var wrappedData = data.ParseJson<NetworkSingleMoveReturn>(GameMove.settings);

        return wrappedData.Select(jData => new NetworkResponse(
            jData.moveorder, jData.rowversion,
            new EpicNetworkReceiveMessage(jData.movedata,jData.player1secondsleft, jData.player2secondsleft, NetworkMessageType.normal, jData.senderidx)
        ));
    }
}
