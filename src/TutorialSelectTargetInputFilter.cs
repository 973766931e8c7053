/*
 * Accepts targets when their number equals the length of the comma-separated cards list. Card
 * targets match by StringId and player targets by their Id as text, so a player with Id 2 needs
 * "2" in the list.
 */
using EpicServerCore;
using System;
using System.Collections.Generic;
using UnityEngine;

using EpicTutorial;


public class TutorialSelectTargetInputFilter :  MonoBehaviour, ITutorialInputValidator {
    public string cards;
    [TextArea(5, 10)]
    public string helpMessage;

    #region ITutorialInputValidator

    public string HelpMessage { get { return helpMessage; } }

    public bool Validate(object data) {
        var targets = data as List<EffectTarget>;
        var validCardList = new List<string>(cards.Split(','));

        if (targets.Count != validCardList.Count) {
            return false;
        }

        for (int i = 0; i < targets.Count; i++) {
            EffectTarget target = targets[i];
            // Target types other than card and player are not checked and pass.
            if (target.TargetType == TargetType.Card) {
                var card = Battleboard.Instance.GetCardById(target.Id);
                if (!validCardList.Contains(card.StringId)) {
                    return false;
                }
            }
            else if (target.TargetType == TargetType.Player) {
                if (!validCardList.Contains(target.Id.ToString())) {
                    return false;
                }
            }
        }

        return true;
    }

    #endregion
}
