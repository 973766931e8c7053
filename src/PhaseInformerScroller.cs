/*
 * Shows the current game phase as a banner with two slots: index 0 holds what is on screen and
 * index 1 holds the incoming item. OnPhaseChange turns each new phase into a queue item. While no
 * animation runs, Update starts DoPhaseChange for the newest queued item, which fills slot 1,
 * fires AnimateIn and waits. SignalAnimationEnded, which the animator is expected to call, copies
 * slot 1 into slot 0 and clears the busy state so the queue can move on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EpicServerCore;
using com.belvaro;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class PhaseInformerIconSetup {
    public GamePhasesSpritesEnum Phase;
    public bool isMyInitiative;
    public Sprite Icon;
}

public class PhaseInformerQueueItem {
    public Sprite icon;
    public Sprite playerNameIcon;
    public string text;
}

public class PhaseInformerScroller : MonoBehaviour {

    [SerializeField]
    private Sprite myTurnSprite;
    [SerializeField]
    private Sprite oppTurnSprite;

    public PhaseInformerIconSetup[] Icons;

    public Image[] iconImage;
    public Image[] iconPlayerImage;
    public TextMeshProUGUI[] iconText;
    public Animator animator;
    public ButtonWithTextMesh passButton;

    private string _lastPhase;

    QualeniaLog mLog = QualeniaLogger.GetLog("PhaseInformer");
    List<PhaseInformerQueueItem> mQueue = new List<PhaseInformerQueueItem>();

    /// <summary>
    /// True while no banner animation runs. DoPhaseChange clears it and only SignalAnimationEnded
    /// sets it again, so without that call the queue never advances.
    /// </summary>
    bool _mAnimationEndedFlag = true;

    public void Awake() {
        // Icons needs at least four entries, since the initial blank banner uses Icons[3].
        SetupInfo(0, new PhaseInformerQueueItem() {
             text = string.Empty,
             icon = Icons[3].Icon,
              playerNameIcon = oppTurnSprite
        });
    }

    public void OnPhaseChange(PhaseInfo phase) {

        // The key joins the phase and the initiative holder, so a repeat of both is ignored, while
        // the same phase with a new initiative holder shows again.
        string desc = phase.Phase.ToString() + phase.InitiativePlayerId;

        mLog.Log("OnPhaseChange: Timer {0} | desc: {1} Last:{2}"
                 , Time.realtimeSinceStartup, desc, _lastPhase);

        mLog.Log("Turn:{0} Initiative:{1} Triggers:{2}"
                 , phase.CurrentPlayerId, phase.InitiativePlayerId, phase.ResolvingTriggers);

        if (desc == _lastPhase) {
            return;
        }

        // Returning before _lastPhase is set means a phase that arrives before the local player
        // exists is not treated as seen and can still show later.
        if (Battleboard.Instance.myPlayer == null || Battleboard.Instance.myPlayer.Player == null) {
            return;
        }

        _lastPhase = desc;

        ViewPlayer initiativeHolder = phase.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id
                ? Battleboard.Instance.myPlayer
                : Battleboard.Instance.oppPlayer;

        bool isMyTurn = phase.CurrentPlayerId == Battleboard.Instance.myPlayer.Player.Id;
        bool isMyInitiative = phase.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id;

        string myName = Battleboard.Instance.myPlayer.Player.Name;

        // normal descriptions
        String phaseDesc = PhaseDescription.GetPhaseDescription(phase.Phase.ToString(), new UnityXmlLoader());

        // modify depending on triggers and who's actually resolving it
        if (isMyTurn && !isMyInitiative && phase.ResolvingTriggers) {
            // While triggers resolve and the turn owner is not the initiative holder, the generic
            // text is replaced by who is resolving; the else branch covers the mirrored case.
            phaseDesc = "Opponent resolving an effect";
        } else if (!isMyTurn && isMyInitiative && phase.ResolvingTriggers) {
            phaseDesc = "You resolving an effect";
        }

        // Phase texts may contain _initiative_, which is replaced by the initiative holder's name.
        phaseDesc = phaseDesc.Replace("_initiative_", initiativeHolder.Player.Name);

        PhaseInformerIconSetup icon = GetIcon(GetPhaseSimple(phase.Phase), isMyInitiative);


        // With no matching icon nothing is queued, although _lastPhase has already moved on.
        if (icon != null) {
            PhaseInformerQueueItem item = new PhaseInformerQueueItem() {
                icon = icon.Icon,
                playerNameIcon = isMyTurn ? myTurnSprite : oppTurnSprite,
                text = phaseDesc
            };

            AddQueue(item);
        }
    }

    void Update() {

        // Items that piled up during an animation are dropped except the newest. If three were
        // queued while animating, the first two are discarded and only the third animates.
        while (mQueue.Count > 1 && _mAnimationEndedFlag) {
            // ignore!
            mQueue.RemoveAt(0);
        }

        if (mQueue.Count > 0 && _mAnimationEndedFlag) {
            PhaseInformerQueueItem front = mQueue[0];

            mLog.Log("[Update] Dequeued " + front.text);
            mQueue.RemoveAt(0);

            StartCoroutine(DoPhaseChange(front));
        }
    }

    public void SignalAnimationEnded() { // animatorInEnd
        _mAnimationEndedFlag = true;

        // Copying the incoming slot into the resting slot keeps the new banner after the animation
        // ends, and the rebuild sizes the text in this frame.
        iconText[0].text = iconText[1].text;
        LayoutRebuilder.ForceRebuildLayoutImmediate(iconText[0].rectTransform);

        iconImage[0].sprite = iconImage[1].sprite;
        iconPlayerImage[0].sprite = iconPlayerImage[1].sprite;
    }

    private void SetupInfo(int i, PhaseInformerQueueItem info)
    {
        iconText[i].text = info.text;
        iconImage[i].sprite = info.icon;
        iconPlayerImage[i].sprite = info.playerNameIcon;
    }

    private IEnumerator DoPhaseChange(PhaseInformerQueueItem info) {
        mLog.Log("[DoPhaseChange] Animating in " + info.text);

        // Slot 1 is filled and its layout rebuilt before AnimateIn fires, so the animation already
        // uses the final text size.
        SetupInfo(1, info);

        // rebuild our text layout
        LayoutRebuilder.ForceRebuildLayoutImmediate(iconText[1].rectTransform);

        // show the new stuff on the right bottom
        _mAnimationEndedFlag = false;
        animator.SetTrigger("AnimateIn");
        animator.speed = 1;

        // hide the left, and make that appear later etc...
        while (!_mAnimationEndedFlag) {
            // Checked at each frame end; the coroutine finishes once SignalAnimationEnded sets the
            // flag.
            yield return new WaitForEndOfFrame();
        }

        mLog.Log("[DoPhaseChange] AnimatingIn done (" + info.text + ")");
    }

    public void TestPhaseChange() {
        mLog.Log("TestPhaseChange()");
        // Test items carry no player-name sprite, so that image gets a null sprite.
        int i = UnityEngine.Random.Range(0, Icons.Length);
        AddQueue(new PhaseInformerQueueItem() {
           icon = Icons[i].Icon,
           text = "Test" + UnityEngine.Random.Range(1, 1000)
        });
    }

    public void AddQueue(PhaseInformerQueueItem item) {
        mLog.Log("[AddQueue] Queueing change {0}", item.text);
        mQueue.Add(item);
    }

    GamePhasesSpritesEnum GetPhaseSimple(GamePhaseEnum phase) {
        // Several detailed phases share one simplified sprite; any phase not listed logs a warning
        // and falls back to main.
        switch (phase) {
        case GamePhaseEnum.Assign_Damage_Cur: return GamePhasesSpritesEnum.attack;
        case GamePhaseEnum.Assign_Damage_Opp: return GamePhasesSpritesEnum.attack;
        case GamePhaseEnum.Attack_Cur_Events: return GamePhasesSpritesEnum.attackevent;
        case GamePhaseEnum.Attack_Opp_Events: return GamePhasesSpritesEnum.attackevent;
        case GamePhaseEnum.Block: return GamePhasesSpritesEnum.block;
        case GamePhaseEnum.Block_Cur_Events: return GamePhasesSpritesEnum.blockevent;
        case GamePhaseEnum.Block_Opp_Events: return GamePhasesSpritesEnum.blockevent;
        case GamePhaseEnum.Cur_MainPhase: return GamePhasesSpritesEnum.main;
        case GamePhaseEnum.Deal_Damage_ResolveEffects: return GamePhasesSpritesEnum.attackevent;
        case GamePhaseEnum.EndPhase_ResolveEffects: return GamePhasesSpritesEnum.attackevent;
        case GamePhaseEnum.Opp_EndPhase: return GamePhasesSpritesEnum.end;
        default:
            QualeniaLogger.LogWarning("Can not get simple phase!");
            return GamePhasesSpritesEnum.main;
        }
    }

    PhaseInformerIconSetup GetIcon(GamePhasesSpritesEnum phase, bool initiative) {
        // The first entry matching both phase and initiative wins, so Icons order matters when two
        // entries share them.
        for (int i = 0; i < Icons.Length; ++i) {
            if (Icons[i].isMyInitiative == initiative && Icons[i].Phase == phase) {
                return Icons[i];
            }
        }

        mLog.LogWarning("[GetIconIdx] cannot find icon for " + phase.ToString());
        return null;
    }

    void UpdatePassButtonText(PhaseInfo phase) {
        // Block gets its own label, the event phases get done labels, and main, end and all other
        // phases use Pass.
        switch (phase.Phase) {
        case GamePhaseEnum.Cur_MainPhase:
            passButton.SetText("Pass");
            break;

        case GamePhaseEnum.Attack_Cur_Events:
        case GamePhaseEnum.Attack_Opp_Events:
            passButton.SetText("Done attack events");
            break;

        case GamePhaseEnum.Block_Cur_Events:
        case GamePhaseEnum.Block_Opp_Events:
            passButton.SetText("Done block events");
            break;

        case GamePhaseEnum.Block:
            passButton.SetText("No blocking");
            break;

        case GamePhaseEnum.Opp_EndPhase:
            passButton.SetText("Pass");
            break;

        default:
            passButton.SetText("Pass");
            break;
        }
    }
}
