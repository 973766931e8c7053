/*
 * Shows a list of card ids as a modal overlay. Show returns an input mode whose setup builds a
 * view card for each id and hooks a click on a card to push a zoom view. It also hooks the
 * backdrop to pop the mode, sets the title and fills the scroller. Close, given as the mode's
 * second step, destroys the created cards and hides the backdrop.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using qualenia.cardsystem;

namespace epic.darkdraft
{
    public class DraftCardListView : MonoBehaviour
    {
        [SerializeField] InputModeBehaviour inputModes;
        [SerializeField] QualeniaBaseScroller scroller;

        [SerializeField] DraftViewCard cardFab;
        [SerializeField] GameObject backdrop;

        [SerializeField] DraftZoomCardView zoomView;
        [SerializeField] TextMeshProUGUI title;

        public IQualeniaInputMode Show(IEnumerable<string> cards, string title)
        {
            return InputModes.Create("ShowList", () =>
            {
                backdrop.SetFlexHandlers(FlexEvents.Click(o =>
                {
                    inputModes.Pop();
                }));
                this.title.text = title;
                var fabs = cards.Select(CreateCard).ToArray();
                foreach (var d in fabs)
                {
                    d.Setup(FlexEvents.Click(o =>
                    {
                        // The zoom view gets the clicked card along with the whole list of created
                        // cards.
                        inputModes.Push(zoomView.Zoom(d, fabs.Select(f => f.gameObject).ToList()));
                    }), null, null);
                    
                }
                scroller.InitializeElements(fabs.Select(d => d.gameObject));

                backdrop.SetActive(true);
            }, Close);
        }

        void Close()
        {
            // Destroys every card the scroller holds, which are the ones Show created.
            foreach (var obj in scroller.elements) Destroy(obj);
            backdrop.SetActive(false);
        }

        private DraftViewCard CreateCard(string cardid)
        {
            var card = Instantiate(cardFab.gameObject, transform).GetComponent<DraftViewCard>();
            card.SetCardId(cardid);

            return card;
        }
    }
}
