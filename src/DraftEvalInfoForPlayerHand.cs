/*
 * Puts a debug score panel on each card in the local player's hand. Init stores the hand supplier
 * and the local game, and parses the AI data from a Resources text asset. GenerateDebugInfos then
 * reads each card's id and has AddAiCalcInfo score the card and fill in a new panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using epic.darkdraft;
using epicgameserver.Models;
using UnityEngine;
using UnityEngine.UI;
using darkdraft.ai;

public class DraftEvalInfoForPlayerHand : MonoBehaviour
{
    [SerializeField] private DraftCardEvalInfo infoPrefab;
    
    private Func<List<GameObject>> getHand;
    private DraftLocalGame localGame;
    private DarkDraftAI ai;
    public void Init(Func<List<GameObject>> getHandCards, DraftLocalGame localGame) {
        getHand = getHandCards;
        this.localGame = localGame;
        // Init must run before GenerateDebugInfos, because the parsed AI and the game state are
        // read from these fields.
        ai = DarkDraftAIParser.Parse(Resources.Load<TextAsset>("OutputDraftCardsAI").ToString());
    }

    public void GenerateDebugInfos() {
        // Each call instantiates a new panel under every hand card, so calling it twice leaves two
        // panels on each card.
        getHand().ForEach(e => {
            var card = e.GetComponentInChildren<DraftViewCard>().CardId;
            AddAiCalcInfo(card, e);
        });
    }

    private void AddAiCalcInfo(string card, GameObject target) {
        var cardinfo = DarkDraftAI.Lookup(ai.CardInfos, card);
        var baseScore = cardinfo.BaseScore;
        // All three parts are judged against Player1 and the current round; e.g. base 5, mods 2
        // and future 1 show "Score: 8".
        var modsScore = cardinfo.Modifiers.Sum(m => ai.EvaluateMod(card, localGame.GameState.Player1, DarkDraftLogic.GetRound(localGame.GameState), m));
        var futureScore = ai.EvaluateFutureDrafts(card, localGame.GameState.Player1.Deck);
        var totalScore = (baseScore + modsScore + futureScore).ToString();
        var ins = Instantiate(infoPrefab, target.transform);
        ins.SetEvalInfo("Score: "+totalScore, "Base: "+baseScore, "Mods: "+modsScore, "Future: "+futureScore);
    }
}
