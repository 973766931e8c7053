/*
 * A queued step that moves cards between scrollers. Moves are added beforehand with AddMove, or
 * made by a generator at Start. Start takes each card out of the scroller it sits under, inserts
 * it into its destination, and refreshes every scroller it touched. IsEnded then waits out a time
 * computed from the move time, the longest transition and the per-card delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// Moves cards into scrollers when its turn comes. The cards change scroller at the start;
    /// the step lasts while they travel: the move time (times timeMultiplier), plus `delay` for
    /// each card after the first, plus the longest transition they pass.
    /// </summary>
    public class MoveCardAnim : IQualeniaAnim
    {
        public const float MoveTime = 0.4f;

        public float timeMultiplier = 1f;
        public float delay;

        private readonly List<MoveCardAnimItem> _items = new List<MoveCardAnimItem>();
        private readonly Func<MoveCardAnim, List<MoveCardAnimItem>> _generator;
        private float _endTime;
        /// <summary>
        /// Keeps IsEnded false before Start, when _endTime is still 0 and Time.time would already
        /// be past it.
        /// </summary>
        private bool _started;

        public MoveCardAnim()
        {
        }

        /// <summary>
        /// The moves are made by generator when the step starts, so they see the board of that moment.
        /// </summary>
        public MoveCardAnim(Func<MoveCardAnim, List<MoveCardAnimItem>> generator)
        {
            _generator = generator;
        }

        public void AddMove(GameObject card, QualeniaBaseScroller to, int destIdx,
            QualeniaScrollerTransition[] transitions = null, QualeniaCardSystem system = null)
        {
            _items.Add(new MoveCardAnimItem
            {
                card = card,
                destScroller = to,
                destIdx = destIdx,
                transitions = transitions,
                system = system
            });
        }

        public void AddMove(GameObject card, QualeniaBaseScroller to, int destIdx, QualeniaCardSystem system)
        {
            AddMove(card, to, destIdx, null, system);
        }

        public void Start()
        {
            _started = true;
            if (_generator != null)
            {
                // A null list from the generator adds no moves.
                _items.AddRange(_generator(this) ?? new List<MoveCardAnimItem>());
            }

            var touched = new List<QualeniaBaseScroller>();
            float extra = 0f;
            foreach (var item in _items)
            {
                // Moves without a card or destination are skipped, yet they still count in
                // _items.Count for the delay below.
                if (item.card == null || item.destScroller == null) continue;
                var parent = item.card.transform.parent;
                var from = parent != null ? parent.GetComponent<QualeniaBaseScroller>() : null;
                // A card already under its destination scroller is not removed first, only
                // inserted at destIdx.
                if (from != null && from != item.destScroller)
                {
                    from.RemoveElement(item.card);
                    if (!touched.Contains(from)) touched.Add(from);
                }
                item.destScroller.InsertElement(item.card, item.destIdx);
                if (!touched.Contains(item.destScroller)) touched.Add(item.destScroller);
                if (item.transitions != null && item.transitions.Length > 0)
                {
                    extra = Mathf.Max(extra, item.transitions.Max(t => t.time));
                }
            }

            // Each touched scroller is refreshed once, with time 0, after all moves are made.
            foreach (var s in touched)
            {
                s.Refresh(0f);
            }

            // For three cards with a longest transition of 0.5 s, timeMultiplier 2 and delay 0.1:
            // (0.4 + 0.5) * 2 + 0.1 * 2 = 2.0 s. The delay is not multiplied.
            float total = (MoveTime + extra) * timeMultiplier + delay * Mathf.Max(0, _items.Count - 1);
            _endTime = Time.time + total;
        }

        public void Tick() { }

        public bool IsEnded { get { return _started && Time.time >= _endTime; } }

        public void End() { }

        public void CreateDebug(GameObject o)
        {
            o.name = "MoveCardAnim (" + _items.Count + ")";
        }
    }
}
