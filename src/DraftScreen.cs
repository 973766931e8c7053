/*
 * Drives the draft table by moving card objects between named scrollers of a QualeniaCardSystem
 * and queuing those moves as animations. DrawCards clones five cards from defaultCard into "Space"
 * and animates them to "Hand". PickCard sends the chosen hand card to "Deck" and the rest to
 * "OppWait". OppDrawCard moves "OppWait" into "OppHand", and OppPickCard sends the first two
 * opponent cards to "OppDeck" and the rest to "Burn". Each method gathers its moves into one
 * MoveCardAnim and hands it to animController.
 */
using UnityEngine;
using UnityEngine.UI;
using com.belvaro;

public class DraftScreen : MonoBehaviour
{
    public QualeniaCardSystem cardSystem;
    public GameObject defaultCard;
    public QualeniaAnimController animController;

    public DraftScreen()
    {
    }

    GameObject CreateCard()
    {
        var card = GameObject.Instantiate(defaultCard);
        return card;
    }

    public void DrawCards()
    {
        
        // The "Space" scroller receives these five clones as its whole element set before any of
        // them is animated to the hand.
        var cards = new GameObject[5];
        for (int i=0;i<cards.Length;i++)
        {
            cards[i] = CreateCard();
        }

        cardSystem.GetScroller("Space").ResetElements(cards);

        var scroller = cardSystem.GetScroller("Hand");
        var anim = new MoveCardAnim();
        for (int i = 0; i < cards.Length; i++)
            anim.AddMove(cards[i], scroller, -1, cardSystem);
        animController.Add(anim);
    }

    public void PickCard(GameObject target)
    {
        QualeniaLogger.Log("PickCard");
        var deck = cardSystem.GetScroller("Deck");
        var oppWait = cardSystem.GetScroller("OppWait");
        var elements = cardSystem.GetScroller("Hand").elements;

        var anim = new MoveCardAnim();
        foreach (var ele in elements)
            anim.AddMove(ele, (ele == target) ? deck : oppWait, -1, cardSystem);
        animController.Add(anim);
    }

    public void OppDrawCard()
    {
        var oppWait = cardSystem.GetScroller("OppWait");
        var oppHand = cardSystem.GetScroller("OppHand");
        var elements = oppWait.elements;

        var anim = new MoveCardAnim();
        foreach (var ele in elements)
            anim.AddMove(ele, oppHand, -1, cardSystem);
        animController.Add(anim);
    }

    public void OppPickCard()
    {
        var oppDeck = cardSystem.GetScroller("OppDeck");
        var oppHand = cardSystem.GetScroller("OppHand");
        var burn = cardSystem.GetScroller("Burn");
        var elements = oppHand.elements;

        var anim = new MoveCardAnim();
        for (int i=0;i<elements.Count;i++)
            anim.AddMove(elements[i], (i <= 1) ? oppDeck : burn, -1, cardSystem);
        animController.Add(anim);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
