/*
 * Accepts declared attackers only when their number equals the length of the comma-separated cards
 * list and each attacker's StringId appears in it; order is ignored.
 */
using EpicServerCore;
using System;
using System.Collections.Generic;
using UnityEngine;

using EpicTutorial;


public class TutorialDeclareAttackersInputFilter : MonoBehaviour, ITutorialInputValidator {
    public string cards;
    [TextArea(5, 10)]
    public string helpMessage;

    #region ITutorialInputValidator

    public string HelpMessage { get { return helpMessage; } }

    public bool Validate(object data) {
        var declaredAttackers = data as List<CardData>;
        var validCardList = new List<string>(cards.Split(','));

        // Cards "a,b" require exactly two attackers, each named in the list.
        if (declaredAttackers.Count != validCardList.Count) {
            return false;
        }

        for (int i = 0; i < declaredAttackers.Count; i++) {
            CardData card = declaredAttackers[i];
            if (!validCardList.Contains(card.StringId)) {
                return false;
            }
        }

        return true;
    }

    #endregion
}
