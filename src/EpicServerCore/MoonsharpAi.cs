/*
 * Gives a MoonSharp (Lua) script a set of move helpers for one decision point of a card game. The
 * constructor reads the context's pending input once, and each helper searches that input for an
 * allowed move of one kind. Helpers are meant to be called in priority order: TryMove keeps the
 * first move that comes out as Some and ignores every later attempt, so Move holds the
 * highest-priority move found. Overloads that take a Closure pass their candidate through
 * SomeIfTrue with that script function. When no helper found a move, GetDefaultMove gives a
 * fallback: pass on card input, or a minimal resolution of the first queued effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using qualenia;
using qualenia.Functional;

namespace EpicServerCore {
  public class MoonsharpAi {
    public GameContext mGameContext = null;
    /// <summary>
    /// Read once in the constructor and never reassigned, so helpers never see later input from the
    /// context.
    /// </summary>
    public GameContextInput mInput = null;
    /// <summary>
    /// Stays unset until a TryMove call yields Some; after that it never changes.
    /// </summary>
    Option<GameMove> mMove;
    
    public MoonsharpAi(GameContext g)
    {
      mGameContext = g;
      mInput = mGameContext.GetInput();
    }
    
    public GameContextInput Input
    {
      get
      {
        return mInput;
      }
    }
    public Option<GameMove> Move
    {
      get
      {
        return mMove;
      }
    }
    public bool IsEnded
    {
      get
      {
        return mInput.InputType == GameContextInputType.GameEnded;
      }
    }
    
    /// <summary>
    /// The func runs only while no move has been chosen, so a lower-priority helper does no search
    /// once an earlier one succeeded.
    /// </summary>
    public void TryMove(Func<Option<GameMove>> f)
    {
      mMove = mMove.IsSome ? mMove : f();
    }
    
    Option<GameContextCardInput> GetCardInput()
    {
      // mInput as GameContextCardInput gives null for other input types, so this Option is
      // None.
      return Option.Some(mInput as GameContextCardInput);
    }
    /// <summary>
    /// Same pattern as GetCardInput: None unless the input is an effect input.
    /// </summary>
    Option<GameContextEffectInput> GetEffectInput()
    {
      return Option.Some(mInput as GameContextEffectInput);
    }
    
    /// <summary>
    /// Picks the first action whose card has the given string id and is currently playable; the
    /// move carries the card's numeric Id, not its string id.
    /// </summary>
    public void Play(string card)
    {
      TryMove(() => GetCardInput()
              .SelectMany(c => c.Actions
                          .FindFirst(a => a.CanPlay && a.Card.StringId == card))
              .Select(a => new PlayCardMove(a.Card.Id, null) as GameMove)
              );
    }
    
    /// <summary>
    /// Same search as Play(string), but the found move is then passed through SomeIfTrue with the
    /// script closure.
    /// </summary>
    public void Play(string card, Closure f)
    {
      TryMove(() => GetCardInput()
              .SelectMany(c =>
                          c.Actions.FindFirst(a => a.CanPlay && a.Card.StringId == card))
              .Select(a => new PlayCardMove(a.Card.Id, null) as GameMove)
              .SomeIfTrue(f)
              );
    }
    
    /// <summary>
    /// Matches a power whose description contains desc via ContainsLower; SelectSingle and ToOption
    /// turn the match into an Option.
    /// </summary>
    Option<PowerData> FindPower(IEnumerable<PowerData> powers, string desc)
    {
      return powers.SelectSingle(p => p.Description.ContainsLower(desc)).ToOption();
    }
    
    /// <summary>
    /// Only cards with the given string id that can use powers are searched, and only the first
    /// such card's result is returned, even if a later card with the same id has a matching power.
    /// </summary>
    Option<PowerData> FindPower(IEnumerable<ActionCard> actionCards, string card, string desc)
    {
      var q = actionCards.Where(ac => ac.CanUsePowers && ac.Card.StringId == card);
      return q.Select(ac => FindPower(ac.Powers, desc)).FirstOrDefault();
    }
    
    public void UsePower(string card, string desc, Closure f)
    {
      TryMove(() =>
              GetCardInput()
              .SelectMany(ci =>
                          FindPower(ci.Actions, card, desc),
                         (ci, power) => new PlayPowerMove(power.Id, null) as GameMove)
              .SomeIfTrue(f)
             );
    }
    
    /// <summary>
    /// Chooses blockers against the current player's attack, where attackers are that player's
    /// in-play combatants without Unbreakable. It first gathers blockers until their offense
    /// reaches the attackers' total defense. Failing that, with no Breakthrough attacker it blocks
    /// with one cheap card; with Breakthrough attackers it needs enough blocker defense to absorb
    /// their total offense, or returns None.
    /// </summary>
    Option<List<int>> FindBlockTargets(IEnumerable<ActionCard> actionCards)
    {      
      var actions = actionCards.ToList();
      var attackers = mGameContext.State.GetCards(
        c => (
             c.Location == CardLocation.InPlay &&
             c.ControllerId(mGameContext.State) == mGameContext.State.CurrentPlayerId &&
             c.IsCombatant(mGameContext.State) &&
             !c.Is(mGameContext.State, "Unbreakable")
             )
        ).Cast<Champion>().ToList();

      // None when nothing can block or nobody attacks.
      if (!actions.Any(c => c.CanBlock) || !attackers.Any())
        return new Option<List<int>>(null);

      var totalAttackersDefense = attackers.Sum(c => c.Defense(mGameContext.State));
      com.belvaro.QualeniaLogger.Log("[GameController] totalAttackersDefense = {0}", totalAttackersDefense);
      var selectedOffense = 0;
      // The predicate tests the running sum before adding the card, so the card that reaches the
      // target is still taken. Example: total defense 5, blockers with offense 3 and 3: 0<5 takes
      // the first (sum 3), 3<5 takes the second (sum 6), and 6>=5 returns both ids.
      var blockCards = actions.Where(c => c.CanBlock).TakeWhile(c =>
          {
            bool r = selectedOffense < totalAttackersDefense;
            selectedOffense += mGameContext.State.GetCard<Champion>(c.Id).Offense(mGameContext.State, true);
            return r;
                                              }).ToList();

      com.belvaro.QualeniaLogger.Log("[GameController] selectedOffense = {0}", selectedOffense);

      // ToList above runs the query, so selectedOffense already holds the total of the cards
      // taken.
      if (selectedOffense >= totalAttackersDefense)
      {
        return new Option<List<int>>(
          (from c in blockCards select c.Id).ToList()
        );
      }

      if (!mGameContext.State.GetCards(c =>
             c.Location == CardLocation.InPlay &&
             c.ControllerId(mGameContext.State) == mGameContext.State.CurrentPlayerId &&
             c.IsCombatant(mGameContext.State) &&
             c.Is(mGameContext.State, "Breakthrough")
             ).Any())
      {
        // Non-token cards get a 1000 penalty, so the weakest token is chosen first when there is
        // one. Only actions that can block are considered, and at least one such entry was
        // checked for above.
        var mock = actions.Where(c => c.CanBlock).OrderBy(c => c.Card.Offense + c.Card.Defense + (c.Card.Is("Token") ? 0 : 1000)).First();
        return new Option<List<int>>(new List<int>() { mock.Id });
      }

      // Reached only when some Breakthrough attacker exists, by the check above.
      var breakthroughAttackers = mGameContext.State.GetCards(
           c =>
           c.Location == CardLocation.InPlay &&
           c.ControllerId(mGameContext.State) == mGameContext.State.CurrentPlayerId &&
           c.IsCombatant(mGameContext.State) &&
           c.Is(mGameContext.State, "Breakthrough")
           );

      var totalBreakthroughAttakersOffense = breakthroughAttackers.Sum(c => (c as Champion).Offense(mGameContext.State, true));

      com.belvaro.QualeniaLogger.Log("[GameController] totalBreakthroughAttakersOffense = {0}", totalBreakthroughAttakersOffense);

      selectedOffense = 0;
      // Same running-sum pattern, adding blocker defense against breakthrough offense. Example:
      // offense 4, blockers with defense 2 and 3: 0<4 takes the first (sum 2), 2<4 takes the
      // second (sum 5), and 5 is not below 4, so both block.
      blockCards = actions.Where(c => c.CanBlock).TakeWhile(c =>
          {
            int sel = selectedOffense;
            selectedOffense += mGameContext.State.GetCard<Champion>(c.Id).Defense(mGameContext.State);
            return sel < totalBreakthroughAttakersOffense;
                                                        }).ToList();
      
      // Not enough defense to absorb the breakthrough offense: no block is proposed, leaving the
      // slot free for later helpers.
      if (selectedOffense < totalBreakthroughAttakersOffense)
      {
        return new Option<List<int>>(null);
      }
      
      return new Option<List<int>>(
        (from c in blockCards select c.Id).ToList()
      );
    }
    
    /// <summary>
    /// Blockers come from FindBlockTargets; the second argument of DeclareBlockersMove is always 0
    /// here.
    /// </summary>
    public void Block(Closure f)
    {
      TryMove(() =>
              GetCardInput()
              .SelectMany(ci =>
                          FindBlockTargets(ci.Actions),
                          (ci, blockers) => new DeclareBlockersMove(blockers, 0) as GameMove)
              .SomeIfTrue(f)
             );
    }
    public void Block()
    {
      TryMove(() =>
              GetCardInput()
              .SelectMany(ci =>
                          FindBlockTargets(ci.Actions),
                          (ci, blockers) => new DeclareBlockersMove(blockers, 0) as GameMove));
    }
    /// <summary>
    /// Tries in order: attack with the first attacker when the OutnumberDamageCondition on
    /// Next.Health is met; attack with the first attacker when the next player has no Prepared card
    /// in play; otherwise commit attackers until their offense reaches the defense of the next
    /// player's highest-defense card in play.
    /// </summary>
    public void Attack()
    {
      TryMove(() =>
              GetCardInput()
              .Select(a =>
                      {
                        if (new OutnumberDamageCondition() { Gte = "Next.Health" }.IsMet(null, mGameContext.State))
                          if (a.Actions.FindFirst(c => c.CanAttack).IsSome)
                            return new DeclareAttackersMove(new List<int>() { a.Actions.Where(c => c.CanAttack).First().Id }, false) as GameMove;

                        if (!mGameContext.State.GetCards(
                          c =>
                          c.Location == CardLocation.InPlay &&
                          c.ControllerId(mGameContext.State) == mGameContext.State.NextPlayerId &&
                          (c as Champion).Position == CardPosition.Prepared
                        ).Any())
                        {
                          if (a.Actions.FindFirst(c => c.CanAttack).IsSome)
                            return new DeclareAttackersMove(new List<int>() { a.Actions.Where(c => c.CanAttack).First().Id }, false) as GameMove;
                        }

                        // Takes every card the next player has in play, with no position filter.
                        var preparedBlockers = mGameContext.State.GetCards(c =>
                          c.Location == CardLocation.InPlay &&
                          c.ControllerId(mGameContext.State) == mGameContext.State.NextPlayerId);

                        var blocker = preparedBlockers.Cast<Champion>().OrderByDescending(c => c.Defense(mGameContext.State)).FirstOrDefault();

                        // Null only when the next player has no card in play at all; the earlier
                        // branch falls through to here when no action can attack.
                        if (blocker == null)
                        {
                          if (a.Actions.FindFirst(c => c.CanAttack).IsSome)
                            return new DeclareAttackersMove(new List<int>() { a.Actions.Where(c => c.CanAttack).First().Id }, false) as GameMove;
                          // Returning null inside Select yields None, so a later TryMove can
                          // fill this slot.
                          return null;
                        }

                        int blockerDefense = blocker.Defense(mGameContext.State);
                        var selectedOffense = 0;

                        com.belvaro.QualeniaLogger.Log("[GameController] blockerDefense = {0}", blockerDefense);

                        // Running sum checked before adding, as in FindBlockTargets. Example:
                        // blocker defense 4, attackers with offense 2 and 3: 0<4 takes the first
                        // (sum 2), 2<4 takes the second (sum 5), so both attack; with offense 1
                        // and 1 the sum stays 2 and no attack is declared.
                        var attackCards = a.Actions.Where(c => c.CanAttack).TakeWhile(c =>
                        {
                          int sel = selectedOffense;
                          selectedOffense += mGameContext.State.GetCard<Champion>(c.Id).Offense(mGameContext.State, true);
                          return sel < blockerDefense;
                        }).ToList();

                        com.belvaro.QualeniaLogger.Log("[GameController] selectedOffense = {0}", selectedOffense);

                        if (selectedOffense < blockerDefense)
                        {
                          return null;
                        }

                        return new DeclareAttackersMove(
                            (from c in attackCards select c.Id).ToList(), false) as GameMove;
                        
                      })
             );
    }
    
    /// <summary>
    /// Finds the first queued effect from the card with the given string id that is a choice, then
    /// the single available option whose description contains desc; the move names the effect Id
    /// and that option's index within Choices.
    /// </summary>
    public void Choose(string card, string desc)
    {
      TryMove(() =>
              GetEffectInput()
              .SelectMany(ei =>
                          ei.EffectQueue.FindFirst(e => e.SourceStringId == card && e is ChoiceEffectInfo),
                         (ei, effect) => new { ei, effect })
              .SelectMany(a => Option.Some(a.effect as ChoiceEffectInfo),
                          (a, choice) => new { a, choice })
              .SelectMany(a =>
                          AiScriptUtil.FindSingleIdx(a.choice.Choices, ch => ch.Available && ch.Description.ContainsLower(desc)),
                          (a, eidx) => new ResolveChoiceEffectMove(a.a.effect.Id, eidx) as GameMove)
             );
    }
    
    /// <summary>
    /// Same lookup as Choose(card, desc), filtered through SomeIfTrue with the script closure.
    /// </summary>
    public void Choose(string card, string desc, Closure f)
    {
      TryMove(() =>
              GetEffectInput()
              .SelectMany(ei =>
                          ei.EffectQueue.FindFirst(e => e.SourceStringId == card && e is ChoiceEffectInfo),
                          (ei, effect) => new { ei, effect })
              .SelectMany(a => Option.Some(a.effect as ChoiceEffectInfo),
                          (a, choice) => new { a, choice })
              .SelectMany(a =>
                          AiScriptUtil.FindSingleIdx(a.choice.Choices, ch => ch.Available && ch.Description.ContainsLower(desc)),
                          (a, eidx) => new ResolveChoiceEffectMove(a.a.effect.Id, eidx) as GameMove)
              .SomeIfTrue(f)
             );
    }
    
    /// <summary>
    /// Minimal resolution for one effect, checked by type in this order.
    /// </summary>
    GameMove GetDefaultMove(EffectInfo ei)
    {
      if (ei is ChoiceEffectInfo)
      {
        var cei = ei as ChoiceEffectInfo;
        // Unavailable choices map to -1 and are skipped. Example: availability false, true, true
        // gives -1, 1, 2 and picks index 1. First throws InvalidOperationException when no choice
        // is available.
        return new ResolveChoiceEffectMove(ei.Id,
                                           cei.Choices
                                           .Select((c, idx) => c.Available ? idx : -1)
                                           .First(i => i != -1));
      }
      if (ei is TargetedEffectInfo)
      {
        var tei = ei as TargetedEffectInfo;
        // Takes just the minimum number of targets, in the order they are listed.
        var targets = tei.Targets.Take(tei.MinTargets);
        return new ResolveTargetedEffectMove(ei.Id, targets.ToList());
      }
      if (ei is AssignDamageEffectInfo)
      {
        var aei = ei as AssignDamageEffectInfo;
        // Accepts the assignments already present on the effect.
        return new ResolveAssignDamageEffectMove(ei.Id, aei.Assignments);
      }
      return new ResolveEffectMove(ei.Id);
    }
    
    /// <summary>
    /// Fallback when Move is None: card input passes, effect input resolves the head of the effect
    /// queue, and any other input type, such as GameEnded, throws.
    /// </summary>
    public GameMove GetDefaultMove()
    {
      if (mInput.InputType == GameContextInputType.CardInput)
      {
        return new PassMove();
      }
      if (mInput is GameContextEffectInput)
      {
        var ei = mInput as GameContextEffectInput;
        return GetDefaultMove(ei.EffectQueue[0]);
      }
      throw new InvalidOperationException();
    }
  }
}
