using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// Groups or ungroups the cards of one scroller when its turn comes. getCards names the cards
    /// through SetCard: a card given with a master joins that master's pile (it leaves the row and
    /// is hidden at the master's place); a card given alone stays in the row. The row is then
    /// laid out again.
    /// </summary>
    public class StackCardAnim : IQualeniaAnim
    {
        public QualeniaBaseScroller scroller;

        private readonly Action<StackCardAnim> _getCards;
        private readonly List<KeyValuePair<GameObject, GameObject>> _cards = new List<KeyValuePair<GameObject, GameObject>>();
        private float _endTime;
        private bool _started;

        public StackCardAnim(QualeniaBaseScroller scroller, Action<StackCardAnim> getCards)
        {
            this.scroller = scroller;
            _getCards = getCards;
        }

        public void SetCard(GameObject card, GameObject master = null)
        {
            _cards.Add(new KeyValuePair<GameObject, GameObject>(card, master));
        }

        public void Start()
        {
            _started = true;
            _cards.Clear();
            if (scroller != null)
            {
                _getCards(this);
                foreach (var kv in _cards)
                {
                    if (kv.Key == null || kv.Value == null) continue;
                    scroller.RemoveElement(kv.Key);
                    kv.Key.transform.localPosition = kv.Value.transform.localPosition;
                    kv.Key.SetActive(false);
                }
                scroller.Refresh(0f);
            }
            _endTime = Time.time + (scroller != null ? scroller.scrollTime : 0f);
        }

        public void Tick() { }

        public bool IsEnded { get { return _started && Time.time >= _endTime; } }

        public void End() { }

        public void CreateDebug(GameObject o)
        {
            o.name = "StackCardAnim";
        }
    }
}
