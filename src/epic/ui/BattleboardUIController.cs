using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using qualenia.cardsystem;

public class BattleboardUIController : MonoBehaviour {
    [SerializeField]
    Nav2Screen screen;

    static BattleboardUIController _instance;
    public static BattleboardUIController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<BattleboardUIController>();
            }
            return _instance;
        }
    }

    public BattleboardPanelsManager panels;
    public CanvasGroup uiInfoLayer;
    public ParticleSystem cameraViewParticles;
    public GameObject additionalLight;
    public BattleboardListCardsManager listCardsManager;
    public WwwCallPopupV2 WwwPopup;
    public SettingsPopup settingsPopup;
    public GameLogPopup gameLogPopup;
    public ConfirmPopup confirmPopup;
    public InfoPopupV2 infoPopup;
    public CardPropertyInfoPopup cardPropertyInfoPopup;
    public GameObject nextGameButton;
    public UnityEngine.UI.Button cameraButton;
    public AudioSource myInitiativeSound;
    public QualeniaBaseScroller deckScroller;
    public QualeniaBaseScroller copyScroller;
    public PassButtonsManager passButtonsManager;

    public bool InputStatus {
        get {
            if (_eventSystem == null) {
                _eventSystem = GameObject.Find("EventSystem");
            }
            if (_eventSystem != null) {
                return _eventSystem.activeInHierarchy ;
            }
            else throw new System.Exception("Cannot find 'EventSystem' (get)");
        }
        set {
            if (_eventSystem == null) {
                _eventSystem = GameObject.Find("EventSystem");
            }
            if (_eventSystem != null) {
                _eventSystem.SetActive(value);
            }
            else throw new System.Exception("Cannot find 'EventSystem' (set)");
        }
    }

    public Camera uiCamera;

    [HideInInspector]
    public bool AIDebugMode = false;

    GameObject _eventSystem;

    void Awake() { _eventSystem = GameObject.Find("EventSystem"); }

    string _lastPhase;


    public static void StartBoard(Nav2Screen screen, Infrastructure.StartGameBase start, bool allowLeaving = true, int screensToPop = 0) {
        screen.NavManager.PopAndPushLevel("PlayScreen", screensToPop, s => {
            Battleboard.Instance.StartBoard(start, allowLeaving);
            BattleboardUIController.Instance.UpdateDebugObjectsState();
        });
    }

    public void BackClick() {
        screen.PopScreen();
    }

	public void SettingsClick() {
        if (Battleboard.Instance != null) Battleboard.Instance.cameraManager.ResetToDefault();
        settingsPopup.ShowInstantly();
	}

    public void SwitchUIStatus(bool status) {
        if (uiInfoLayer != null) {
            uiInfoLayer.interactable = status;
            uiInfoLayer.alpha = (status) ? 1f : 0f;
            var main = cameraViewParticles.main;
            main.startColor = status ? Color.white : Color.clear;
        }
        additionalLight.SetActive(status);
        BoardClick();
	}

    public bool ZoomCardsList(GameObject card, bool copyCards = false) {
        com.belvaro.QualeniaLogger.Log("[ZoomCardsList] card = " + card );
        if (AIDebugMode) copyCards = false;

        ViewCard vCard = Battleboard.Instance.GetViewCardByGameObject(card);

        if (vCard == null) return false;

        string pStr = (vCard.Card.ControllerId == Battleboard.Instance.view.Me.Id) ? "Player" : "Opp";
        if (pStr == "Opp" && vCard.Card.Location==EpicServerCore.CardLocation.Deck) return false;

        if (!listCardsManager.IsOpened && vCard.Card.Location == EpicServerCore.CardLocation.Discard) {
            var scroller = Battleboard.Instance.cardSystem.GetScroller(pStr + ".Discard");
            if (scroller.elements != null && scroller.elements.Count > 0) {
                if (copyCards) listCardsManager.ShowCards(FillCopyScroller(scroller));
                else listCardsManager.ShowCards(scroller);
                HideSmallPanels();
                return true;
            }
        }
        return false;
    }

    public void InitiativeCheck() {
        Invoke("InitiativeCheckDO", 0.2f);
    }

    public bool IsInfoLayerActive() {
        if (uiInfoLayer.alpha == 0f) return false;
        return true;
    }

    public bool IsBlockPanelsOpened() {
        return settingsPopup.gameObject.activeInHierarchy ||
               gameLogPopup.gameObject.activeInHierarchy ||
               confirmPopup.gameObject.activeInHierarchy ||
               infoPopup.gameObject.activeInHierarchy ||
               panels.cardActionsPanel.gameObject.activeInHierarchy ||
               panels.cardViewPanel.gameObject.activeInHierarchy ||
               panels.gameEndPanel.gameObject.activeInHierarchy;
    }

    public bool HaveAnyCardsInRevealDeckScroller() {
        bool res = (Battleboard.Instance.cardSystem.GetScroller(string.Format("{0}.{1}", "Player", "RevealDeck")).elements.Count > 0);
        return res;
    }

	void InitiativeCheckDO(){
        if (Battleboard.Instance.lastPhaseInfo != null) {
            var currentLastPhase = Battleboard.Instance.lastPhaseInfo.ToString();
            if (currentLastPhase == _lastPhase) {
                return;
            }
            _lastPhase = currentLastPhase;
            var weHaveInitiative = Battleboard.Instance.lastPhaseInfo.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id;
            if (weHaveInitiative) {
                Battleboard.Instance.cardSystem.animController.Add(() => {
                    myInitiativeSound.Play();
                });
            }
        }
    }

    public void StartGameId(int id) {
        
        PlayOnlineManager.LoadGameId = id;
        PlayOnlineManager.OpenPlayOnline(screen, this.gameObject.scene, 2);
    }

    public void NextGameClick()
    {
        PlayOnlineManager.LoadNext = true;
        PlayOnlineManager.OpenPlayOnline(screen, this.gameObject.scene, 2);
    }


    public void ConcedeClick() {
        Battleboard.Instance.ExecuteMove(new ConcedeMove(Battleboard.Instance.myPlayer.Player.Id), false);
    }

    public void ShowGameLog() {
        gameLogPopup.gameLog = Battleboard.Instance.GetGameLog();
        gameLogPopup.InitPopup();
        gameLogPopup.ShowInstantly();
    }

    public void BoardClick() {
        passButtonsManager.HidePassesPanel();
        HideSmallPanels();
    }

    public void HideSmallPanels() {
        panels.cardPowersPanel.HideInstantly();
    }

	private void UpdateDebugObjectsState()
	{
#if UNITY_IPHONE || ANDROID_NATIVE_BUILD || ANDROID
		if (!PlayerPrefs.HasKey("DebugInfo")) return;

		bool debug = false;

		if (PlayerPrefs.GetString("DebugInfo") == "on") debug = true;

		if (!debug) {
			var isDevObjs = GameObject.FindObjectsOfType<PlatformSpecificObject>();
			for (int i =0 ; i< isDevObjs.Length; i++) {
				if (isDevObjs[i] == null) continue;
				if (isDevObjs[i].IsDevelopmentBuild)
					if (isDevObjs[i].gameObject.GetComponent<qualenia.cardsystem.Console>()== null)
						isDevObjs[i].gameObject.SetActive(false);
			}
		}
#endif
	}

    public void ShowDeckCards() {
        if (NetworkBattleBoard.Instance.gameItem == null) {
            com.belvaro.QualeniaLogger.Log( "[ShowDeckCards] it's not network game");
            return;
        }
        if (NetworkBattleBoard.Instance.gameItem.GameType == OnlineGameType.DarkDraft || NetworkBattleBoard.Instance.gameItem.GameType == OnlineGameType.Constructed) {
            var scroller = FillDeckScroller();
            if (scroller.elements != null && scroller.elements.Count > 1) {
                Instance.listCardsManager.ShowCards(scroller);
            }
        }
    }

    public void ShowOppBanishedCards() {
        int pIndex = 1;
        if (NetworkBattleBoard.Instance.gameItem != null) {
            pIndex = (NetworkBattleBoard.Instance.gameItem.P1Id == LoginInfo.Instance.UserId.ToString()) ? 1 : 0;
        }
        var banished = Battleboard.Instance.GetCardDataByLocations(pIndex, new List<CardLocation>() { CardLocation.Deck });
        listCardsManager.ShowCards(FillCopyScroller(banished, "Banished"));
    }

    public void ViewModeOn() {
        Battleboard.Instance.cardSystem.PushInputMode(Battleboard.Instance.inputModes.viewInputMode);
    }

    Dictionary<ViewCard, int> deckScrollerCards;
    QualeniaBaseScroller FillDeckScroller() {
        if (deckScrollerCards == null) {
            deckScrollerCards = new Dictionary<ViewCard, int>();

            var deckRes = new EpicServerCore.DeckRepository(new UnityXmlLoader());
            var deckId = NetworkBattleBoard.Instance.gameItem.P1Id == LoginInfo.Instance.UserId.ToString() ? NetworkBattleBoard.Instance.gameItem.P1Deck : NetworkBattleBoard.Instance.gameItem.P2Deck;
            var options = new DeckOptions(deckId);
            var cards = deckRes.LoadDeck(0, options).OrderBy(c => c.Name).ToList();

            var cardHandler = GameObject.Find("CardZoomView").GetComponent<EpicClickHandler>();

            foreach (var g in cards.GroupBy(cd => cd.StringId)) {
                GameObject pref = Instantiate(Battleboard.Instance.cardPrefabDesktop);
                ViewCard vCard = pref.GetComponentInChildren<ViewCard>();
                vCard.quantity = g.Count();
                vCard.Card = g.First();
                FlexEventTrigger trig = pref.GetComponentInChildren<FlexEventTrigger>();
                trig.triggers = new MonoBehaviour[] { cardHandler };

                deckScrollerCards.Add(vCard,vCard.quantity);
            }
        }

        var pIndex = (NetworkBattleBoard.Instance.gameItem.P1Id == LoginInfo.Instance.UserId.ToString()) ? 0 : 1;
        var used = Battleboard.Instance.GetCardDataByLocations(pIndex, new List<CardLocation>() { CardLocation.Discard, CardLocation.Hand, CardLocation.InPlay, CardLocation.SpellCast });

        foreach (var cardQ in deckScrollerCards) {
            var cc = used.Count(cd => cd.StringId == cardQ.Key.Card.StringId);
            cardQ.Key.quantity = cardQ.Value - cc;
            cardQ.Key.UpdateCardData(cardQ.Key.Card);
            cardQ.Key.gameObject.SetActive( cc < cardQ.Value );
        }

        deckScroller.ResetElements(deckScrollerCards.Select(vc => vc.Key.gameObject).Where(g => g.activeSelf).ToArray());

        return deckScroller;
    }

    QualeniaBaseScroller FillCopyScroller(QualeniaBaseScroller sourceScroller) {
        copyScroller.elements.ForEach(e => DestroyImmediate(e));

        var zoomV = GameObject.Find("CardZoomView");
        EpicClickHandler handler = zoomV.GetComponent<EpicClickHandler>();
        copyScroller.ResetElements(sourceScroller.elements.Select(e => {
            GameObject g = Instantiate(e);
            ViewCard vCard = g.GetComponentInChildren<ViewCard>();
            vCard.Card = Battleboard.Instance.GetViewCardByGameObject(e).Card;
            FlexEventTrigger trig = g.GetComponentInChildren<FlexEventTrigger>();
            trig.triggers = new MonoBehaviour[] { handler };
            return g;
        }).ToArray());
        copyScroller.name = sourceScroller.name + "Copy";
        return copyScroller;
    }

    QualeniaBaseScroller FillCopyScroller(List<CardData> data, string name) {
        copyScroller.elements.ForEach(e => DestroyImmediate(e));

        var zoomV = GameObject.Find("CardZoomView");
        EpicClickHandler handler = zoomV.GetComponent<EpicClickHandler>();
        copyScroller.ResetElements(data.Select(d => {
            GameObject g = Instantiate(Battleboard.Instance.cardPrefabDesktop);
            ViewCard vCard = g.GetComponentInChildren<ViewCard>();
            vCard.Card = d;
            FlexEventTrigger trig = g.GetComponentInChildren<FlexEventTrigger>();
            trig.triggers = new MonoBehaviour[] { handler };
            return g;
        }).ToArray());
        copyScroller.name = name;
        return copyScroller;
    }
}



namespace epic.ui
{
    public class CameraManager : MonoBehaviour
    {
        [SerializeField]
        private CameraManagerPoint[] _cameraPoints;

        public float _moveTime;

        private int _selectedPoint;

        public void Start()
        {
            _selectedPoint = -1;
            ResetToDefault();
        }

        private IEnumerator MoveToPoint(CameraManagerPoint pt)
        {
            var startTime = Time.time;

            var cam = Camera.main;
            var startPos = cam.transform.position;
            var endPos = pt.transform.position;
            var startFov = cam.fieldOfView;
            var endFov = pt.GetFov(cam);

            while (true)
            {
                var t = (Time.time - startTime) / _moveTime;
                if (t >= 1)
                {
                    cam.transform.position = endPos;
                    cam.fieldOfView = endFov;
                    yield break;
                }

                cam.transform.position = Vector3.Lerp(startPos, endPos, t);
                cam.fieldOfView = Mathf.Lerp(startFov, endFov, t);

                yield return null;
            }
        }

        private void SetSelectedPoint(int point)
        {
            if (_selectedPoint == point) return;
            _selectedPoint = point;
            StopAllCoroutines();
            StartCoroutine(MoveToPoint(_cameraPoints[_selectedPoint]));
        }

        private static int mod(int x, int m)
        {
            var r = x % m;
            return r < 0 ? r + m : r;
        }

        private void DeltaSelectedPoint(int delta)
        {
            SetSelectedPoint(mod(_selectedPoint + delta, _cameraPoints.Length));
        }

        public void CamButtonPressed()
        {
            DeltaSelectedPoint(1);
        }

        public void CamButtonNext()
        {
            DeltaSelectedPoint(1);
        }

        public void CamButtonPrevious()
        {
            DeltaSelectedPoint(-1);
        }

        public void ResetToDefault()
        {
            SetSelectedPoint(0);
        }

        public void SetToPoint(string point)
        {
            var pointsearch = point.ToLowerInvariant();
            var pc = _cameraPoints.FirstOrDefault(p => p.name.ToLowerInvariant() == pointsearch);
            SetSelectedPoint(!pc ? 0 : System.Array.IndexOf(_cameraPoints, pc));
        }
    }

}
