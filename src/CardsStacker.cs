/*
 * Groups identical token cards on the battle board into stacks and splits them again. A stack is a
 * master card whose cardStacking lists its child cards, and a card that is inactive in the
 * hierarchy is treated as hidden inside some stack. Unstacking reactivates children and adds them
 * back to a scroller looked up by parent object name. Whole-scroller work is queued as
 * StackCardAnim objects on the card system's animation controller, which are handed GetStacks or
 * GetUnStacks as callbacks. Single-card removal is queued as a DelegateAnim or done at once. Every
 * public method returns without effect while EpicGameController's StackCards value is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using UnityEngine;

/// <summary>
/// componnet de rang superieur ??? est une singleton et contient des methodes qui vont avoir du sens de la maniere general pour l'ensemble des cas
/// un singleton par scene
/// </summary>
public class CardsStacker : MonoBehaviour
{
    #region instance
    private static CardsStacker _instance;
    /// <summary>
    /// The instance is found lazily with FindObjectOfType and cached; the property returns null
    /// while the scene has no CardsStacker.
    /// </summary>
    public static CardsStacker Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CardsStacker>();
            }
            return _instance;
        }
    }

    #endregion

    #region ReStack

    /// <summary>
    /// Restack all cards
    /// </summary>
    public void ReStack()
    {
        if (EpicGameController.Instance.StackCards == 0) return;
        Debug.LogWarning("[ReStack] all 4 scrollers");
        List<QualeniaBaseScroller> scrollers = new List<QualeniaBaseScroller>();
        scrollers.Add(Battleboard.Instance.cardSystem.GetScroller("Player.InPlay"));
        scrollers.Add(Battleboard.Instance.cardSystem.GetScroller("Player.Combat"));
        scrollers.Add(Battleboard.Instance.cardSystem.GetScroller("Opp.InPlay"));
        scrollers.Add(Battleboard.Instance.cardSystem.GetScroller("Opp.Combat"));
        for (int i = 0; i < scrollers.Count; i++)
        {
            // Counts every card, including those already held in stacks: each element counts 1
            // plus its children. Elements holding 0, 0 and 2 children give 1 + 1 + 3 = 5.
            int cardCountAndStackCount = scrollers[i].elements.Sum((e) =>
            {
                List<GameObject> childs = Battleboard.Instance.GetViewCardByGameObject(e).cardStacking.GetStackChilds();
                return (childs == null ? 0 : childs.Count) + 1;
            });
            // Scrollers are told apart by name. One whose name contains "combat" is restacked only
            // from 4 cards, and one containing "inplay" only from 5.
            if (scrollers[i].gameObject.name.ToLowerInvariant().IndexOf("combat") != -1 && cardCountAndStackCount < 4)
            {
                continue;
            }
            if (scrollers[i].gameObject.name.ToLowerInvariant().IndexOf("inplay") != -1 && cardCountAndStackCount < 5)
            {
                continue;
            }
            // GetStacks is handed over as the callback that works out the stacks for this
            // scroller.
            StackCardAnim stackCardAnim = new StackCardAnim(scrollers[i], GetStacks);
            Battleboard.Instance.cardSystem.animController.Add(stackCardAnim);
        }
    }

    #endregion


    #region restack

    public void UnStackInScroller(List<QualeniaBaseScroller> scrollers, bool immediately = false)
    {
        if (EpicGameController.Instance.StackCards == 0) return;
        Debug.LogWarning("[UnStackInScroller]");
        if (immediately)
        {
            // With immediately set, each card is unstacked now. The list is copied first because
            // unstacking calls AddElement on these same scrollers while the loop runs.
            scrollers.ForEach((s) =>
            {
                s.elements.ToList().ForEach((e) =>
                {
                    UnStackIfPossible(e, immediately);
                });
            });
        }
        // An unstack animation is queued for every scroller, whether or not the immediate pass
        // ran.
        for (int i = 0; i < scrollers.Count; i++)
        {
            StackCardAnim stackCardAnim = new StackCardAnim(scrollers[i], GetUnStacks);
            Battleboard.Instance.cardSystem.animController.Add(stackCardAnim);
        }
    }

    public void UnStackIfPossible(GameObject o, bool immediately = false, bool withRefresh = false)
    {
        if (EpicGameController.Instance.StackCards == 0) return;
        ViewCard vc = Battleboard.Instance.GetViewCardByGameObject(o);
        if (vc == null)
        {
            return;
        }
        // A card with children is a master, and its whole stack is broken up. With immediately set
        // this is done now and also queued as a DelegateAnim.
        if (vc.cardStacking.GetStackChilds() != null && vc.cardStacking.GetStackChilds().Count > 0)
        {
            if (immediately)
            {
                UnStackCard(vc, withRefresh);
            }
            Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(delegate ()
            {
                UnStackCard(vc, withRefresh);
            }));
        }
        // An inactive card is taken as a hidden child, so only it is removed from its master's
        // stack.
        if (!vc.gameObject.activeInHierarchy)
        {
            if (immediately)
            {
                UnParentCard(vc, withRefresh);
            }
            Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(delegate ()
            {
                UnParentCard(vc, withRefresh);
            }));
        }
    }

    /// <summary>
    /// Breaks up the whole stack the card belongs to. A hidden child is first resolved to its
    /// master through GetMasterFor. Each non-null child is added to the master's scroller,
    /// activated and cleared as a child, and then the master's own links are cleared. The scroller
    /// is refreshed only when withRefresh is set.
    /// </summary>
    private void UnStackCard(ViewCard viewCard, bool withRefresh)
    {
        com.belvaro.QualeniaLogger.Log("[UnStackCard] Card = " + viewCard.gameObject.name + " | withRefresh = " + withRefresh);
        if (!viewCard.gameObject.activeInHierarchy)
        {
            viewCard = GetMasterFor(viewCard.gameObject);
        }
        List<GameObject> childs = viewCard.cardStacking.GetStackChilds();
        if (childs != null && childs.Count > 0)
        {
            QualeniaBaseScroller scroller = Battleboard.Instance.cardSystem.GetScroller(viewCard.transform.parent.gameObject.name);
            for (int i = 0; i < childs.Count; i++)
            {
                if (childs[i] == null)
                {
                    continue;
                }
                scroller.AddElement(childs[i]);
                childs[i].SetActive(true);
                Battleboard.Instance.GetViewCardByGameObject(childs[i]).cardStacking.SetAsChild(null);
                com.belvaro.QualeniaLogger.Log("[UnStackCard] ENABLE Card = " + childs[i].name + " | status = " + childs[i].activeInHierarchy);
            }
            viewCard.cardStacking.SetAsMaster(null);
            viewCard.cardStacking.SetAsChild(null);
            if (withRefresh)
            {
                scroller.Refresh(-1);
            }
        }
    }

    /// <summary>
    /// Removes one card from its stack and keeps the rest stacked. For a hidden child, its master
    /// stays master over the other children. For an active master, its first non-null child becomes
    /// master of the remaining ones. Example with master M and children [A, B]: UnParentCard(A)
    /// leaves M over [B], while UnParentCard(M) makes A master over [B], activates A and adds it to
    /// the scroller's elements if missing.
    /// </summary>
    private void UnParentCard(ViewCard startCard, bool withRefresh)
    {
        com.belvaro.QualeniaLogger.Log("[UnParentCard] startCard = " + startCard.gameObject.name + " | withRefresh = " + withRefresh);
        ViewCard oldMaster = startCard;
        ViewCard newMaster = null;
        if (!startCard.gameObject.activeInHierarchy)
        {
            startCard = GetMasterFor(startCard.gameObject);
            // A hidden card that no element of its scroller claims as a child is left alone.
            if (startCard == null) return;
            newMaster = startCard;
        }
        QualeniaBaseScroller scroller = Battleboard.Instance.cardSystem.GetScroller(startCard.transform.parent.gameObject.name);
        List<GameObject> childs = startCard.cardStacking.GetStackChilds();
        if (childs != null && childs.Count > 0)
        {
            List<GameObject> newChilds = new List<GameObject>();
            for (int i = 0; i < childs.Count; i++)
            {
                if (childs[i] == null)
                {
                    continue;
                }
                if (newMaster == null)
                {
                    newMaster = Battleboard.Instance.GetViewCardByGameObject(childs[i]);
                }
                else if (oldMaster.gameObject != childs[i])
                {
                    // Children other than the removed card stay under the new master.
                    newChilds.Add(childs[i]);
                }
            }
            oldMaster.cardStacking.SetAsMaster(null);
            oldMaster.cardStacking.SetAsChild(null);

            newMaster.cardStacking.SetAsMaster(newChilds);
            newMaster.cardStacking.SetAsChild(null);

            newMaster.gameObject.SetActive(true);
            if (!scroller.elements.Contains(newMaster.gameObject))
            {
                scroller.elements.Add(newMaster.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns the element in the card's scroller, found by the card's parent name, whose stack
    /// children include the card. Returns null when none does.
    /// </summary>
    private ViewCard GetMasterFor(GameObject card)
    {
        QualeniaBaseScroller scroller = Battleboard.Instance.cardSystem.GetScroller(card.transform.parent.gameObject.name);
        for (int j = 0; j < scroller.elements.Count; j++)
        {
            ViewCard viewCard2 = Battleboard.Instance.GetViewCardByGameObject(scroller.elements[j]);
            if (viewCard2 != null)
            {
                List<GameObject> childs = viewCard2.cardStacking.GetStackChilds();
                if (childs != null && childs.Contains(card))
                {
                    return viewCard2;
                }
            }
        }
        return null;
    }

    #endregion

    #region stacking

    /// <summary>
    /// Callback for the stacking animation. Walks the scroller in order and lets each unclaimed
    /// card collect later identical cards through StackCards. It then stores each result as that
    /// card's stack and reports every card to the animation, with children given their master as
    /// target. Example: for elements [T1, X, T2, T3], where the Ts are the same token and X is not,
    /// T1 gets [T2, T3], X gets an empty list, and T2 and T3 are skipped as already claimed.
    /// </summary>
    public void GetStacks(StackCardAnim stackCardAnim)
    {
        List<GameObject> allChildsInScroller = new List<GameObject>();
        // Reset here because GetChilds, reached through StackCards, adds to this list and would
        // throw if it were null.
        scrollersToRefresh = new List<string>();
        QualeniaBaseScroller scroller = stackCardAnim.scroller;
        Dictionary<ViewCard, List<GameObject>> stacksInScroller = new Dictionary<ViewCard, List<GameObject>>();
        for (int i = 0; i < scroller.elements.Count; i++)
        {
            if (scroller.elements[i] == null)
            {
                continue;
            }
            if (allChildsInScroller.Contains(scroller.elements[i]))
            {
                continue;
            }
            ViewCard viewCard = Battleboard.Instance.GetViewCardByGameObject(scroller.elements[i]);
            if (viewCard == null)
            {
                continue;
            }
            List<GameObject> childs = StackCards(scroller, (i + 1), viewCard);
            allChildsInScroller.AddRange(childs);
            // Every visited card gets an entry, even one with no children, so SetAsMaster below
            // also gives such cards an empty child list.
            stacksInScroller.Add(viewCard, childs);
        }

        foreach (var kvp in stacksInScroller)
        {
            stackCardAnim.SetCard(kvp.Key.gameObject);
            kvp.Key.cardStacking.SetAsMaster(kvp.Value);
            if (kvp.Value.Count > 0)
            {
                for (int j = 0; j < kvp.Value.Count; j++)
                {
                    stackCardAnim.SetCard(kvp.Value[j], kvp.Key.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Callback for the unstacking animation. Each element with a ViewCard is collected. A master's
    /// non-null children are added to the scroller named after the master's parent, activated and
    /// collected too, and the master's child list is cleared. Every collected card is then reported
    /// to the animation with no master.
    /// </summary>
    public void GetUnStacks(StackCardAnim stackCardAnim)
    {
        List<GameObject> cardsInScroller = new List<GameObject>();
        QualeniaBaseScroller scroller = stackCardAnim.scroller;
        for (int i = 0; i < scroller.elements.Count; i++)
        {
            ViewCard viewCard = Battleboard.Instance.GetViewCardByGameObject(scroller.elements[i]);
            if (viewCard == null)
            {
                continue;
            }
            cardsInScroller.Add(scroller.elements[i]);
            if (viewCard.cardStacking.GetStackChilds() != null && viewCard.cardStacking.GetStackChilds().Count > 0)
            {
                List<GameObject> childs = viewCard.cardStacking.GetStackChilds();
                if (childs != null && childs.Count > 0)
                {
                    QualeniaBaseScroller scrollerNew = Battleboard.Instance.cardSystem.GetScroller(viewCard.transform.parent.gameObject.name);
                    for (int j = 0; j < childs.Count; j++)
                    {
                        if (childs[j] == null)
                        {
                            continue;
                        }
                        scrollerNew.AddElement(childs[j]);
                        cardsInScroller.Add(childs[j]);
                        childs[j].SetActive(true);
                        com.belvaro.QualeniaLogger.Log("[GetUnStacks] ENABLE Card = " + childs[j].name + " | status = " + childs[j].activeInHierarchy);
                    }
                    viewCard.cardStacking.SetAsMaster(null);
                }
            }
        }
        for (int i = 0; i < cardsInScroller.Count; i++)
        {
            stackCardAnim.SetCard(cardsInScroller[i]);
        }
    }

    /// <summary>
    /// Names of other scrollers that received released children during the current GetStacks pass.
    /// </summary>
    private List<string> scrollersToRefresh;

    /// <summary>
    /// Check if stack is possible, return all childs that may stack on master card
    /// </summary>
    /// <param name="scroller"></param>
    /// <param name="startIdx"></param>
    /// <param name="baseCard"></param>
    /// <returns></returns>
    private List<GameObject> StackCards(QualeniaBaseScroller scroller, int startIdx, ViewCard baseCard)
    {
        // Only a token card can be a master; null and non-token cards get an empty list.
        List<GameObject> res = new List<GameObject>();
        if (baseCard == null)
        {
            return res;
        }
        if (!baseCard.Card.Is("Token"))
        {
            return res;
        }

        // Keeps the base card's existing children that still match it, while GetChilds releases
        // the rest.
        res.AddRange(GetChilds(scroller, baseCard));
        for (int i = startIdx; i < scroller.elements.Count; i++)
        {
            if (scroller.elements[i] == null)
            {
                continue;
            }
            ViewCard viewCard = Battleboard.Instance.GetViewCardByGameObject(scroller.elements[i]);
            if (viewCard == null)
            {
                continue;
            }
            // A later identical card joins the stack together with its own matching children, and
            // its own stack list is cleared.
            if (baseCard.IsTheSame(viewCard))
            {
                res.Add(scroller.elements[i]);
                res.AddRange(GetChilds(scroller, viewCard));
                viewCard.cardStacking.SetAsMaster(null);
                viewCard.cardStacking.SetAsChild(baseCard.gameObject);
            }
        }

        // Distinct drops any card gathered twice.
        return res.Distinct().ToList();
    }

    /// <summary>
    /// Splits the base card's current children. Those identical to the base are returned. The
    /// others are activated and cleared as children, and they go to the base's scroller when they
    /// share its parent. Otherwise they go to the scroller named after their own parent, whose name
    /// is recorded in scrollersToRefresh, so that list must already be set, as GetStacks does.
    /// </summary>
    private List<GameObject> GetChilds(QualeniaBaseScroller scroller, ViewCard baseCard)
    {
        List<GameObject> res = new List<GameObject>();
        List<GameObject> childs = baseCard.cardStacking.GetStackChilds();
        if (childs != null && childs.Count > 0)
        {
            for (int j = 0; j < childs.Count; j++)
            {
                if (childs[j] == null)
                {
                    continue;
                }
                ViewCard viewCard2 = Battleboard.Instance.GetViewCardByGameObject(childs[j]);
                if (viewCard2 == null)
                {
                    continue;
                }
                if (baseCard.IsTheSame(viewCard2))
                {
                    res.Add(childs[j]);
                }
                else if (baseCard.transform.parent == childs[j].transform.parent)
                {
                    scroller.AddElement(childs[j]);
                    childs[j].SetActive(true);
                    viewCard2.cardStacking.SetAsChild(null);
                }
                else
                {
                    QualeniaBaseScroller scroller2 = Battleboard.Instance.cardSystem.GetScroller(childs[j].transform.parent.gameObject.name);
                    scroller2.AddElement(childs[j]);
                    childs[j].SetActive(true);
                    viewCard2.cardStacking.SetAsChild(null);
                    if (!scrollersToRefresh.Contains(scroller2.gameObject.name))
                    {
                        scrollersToRefresh.Add(scroller2.gameObject.name);
                    }
                }
            }
        }
        return res;
    }

    #endregion

}
