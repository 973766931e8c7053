/*
 * Builds input modes for callers that only have callbacks and objects to toggle. A delegate mode
 * shows its state objects and then runs its activate callback. On deactivation it hides them and
 * then runs its deactivate callback, and either callback may be null. A sequence mode wraps
 * several modes as one: it forwards Activate in the given order and Deactivate in reverse, joins
 * their names with "+" and joins their Enter and Exit animations through Animations.Sequential.
 */
using System;
using System.Linq;
using UnityEngine;

namespace qualenia.cardsystem
{
    public static class InputModes
    {
        /// <summary>
        /// A mode that shows stateGos and runs activate while it is on top, and hides them and
        /// runs deactivate when it is covered or leaves.
        /// </summary>
        public static IQualeniaInputMode Create(string name, Action activate, GameObject[] stateGos = null,
            Action deactivate = null, IQualeniaAnim enter = null, IQualeniaAnim exit = null)
        {
            // stateGos, deactivate, enter and exit may all be left null; a null stateGos is
            // treated as no objects.
            return new DelegateInputMode(name, activate, stateGos, deactivate, enter, exit);
        }

        public static IQualeniaInputMode Create(string name, Action activate, Action deactivate)
        {
            return new DelegateInputMode(name, activate, null, deactivate, null, null);
        }

        /// <summary>
        /// The given modes as one: activated in order, deactivated in reverse order.
        /// </summary>
        public static IQualeniaInputMode Sequence(params IQualeniaInputMode[] modes)
        {
            return new SequenceInputMode(modes);
        }

        private class DelegateInputMode : IQualeniaInputMode
        {
            private readonly Action _activate;
            private readonly GameObject[] _stateGos;
            private readonly Action _deactivate;

            public DelegateInputMode(string name, Action activate, GameObject[] stateGos, Action deactivate, IQualeniaAnim enter, IQualeniaAnim exit)
            {
                Name = name;
                _activate = activate;
                // Keeps Activate and Deactivate free of a null check on the array; entries inside
                // it may still be null and are skipped one by one.
                _stateGos = stateGos ?? new GameObject[0];
                _deactivate = deactivate;
                Enter = enter;
                Exit = exit;
            }

            public string Name { get; private set; }
            public IQualeniaAnim Enter { get; private set; }
            public IQualeniaAnim Exit { get; private set; }

            public void Activate()
            {
                // Objects are shown before the callback runs, so activate already sees them
                // active.
                foreach (var o in _stateGos)
                {
                    if (o != null) o.SetActive(true);
                }
                if (_activate != null) _activate();
            }

            public void Deactivate()
            {
                // Objects are hidden before the callback runs, so deactivate sees them inactive.
                foreach (var o in _stateGos)
                {
                    if (o != null) o.SetActive(false);
                }
                if (_deactivate != null) _deactivate();
            }
        }

        private class SequenceInputMode : IQualeniaInputMode
        {
            private readonly IQualeniaInputMode[] _modes;

            public SequenceInputMode(IQualeniaInputMode[] modes)
            {
                // Null modes are dropped first, so they add nothing to the name or the animations:
                // modes named a, null and b give Name "a+b".
                _modes = modes.Where(m => m != null).ToArray();
                Name = string.Join("+", _modes.Select(m => m.Name));
                Enter = Join(_modes.Select(m => m.Enter));
                Exit = Join(_modes.Select(m => m.Exit));
            }

            private static IQualeniaAnim Join(System.Collections.Generic.IEnumerable<IQualeniaAnim> anims)
            {
                var a = anims.Where(x => x != null).ToArray();
                // Modes without an animation are skipped; when none has one, the result is null
                // rather than an empty sequence.
                return a.Length == 0 ? null : Animations.Sequential(a);
            }

            public string Name { get; private set; }
            public IQualeniaAnim Enter { get; private set; }
            public IQualeniaAnim Exit { get; private set; }

            public void Activate()
            {
                foreach (var m in _modes) m.Activate();
            }

            public void Deactivate()
            {
                // For modes a then b, Activate runs a then b and Deactivate runs b then a, so each
                // mode is undone before the ones activated ahead of it.
                foreach (var m in _modes.Reverse()) m.Deactivate();
            }
        }
    }
}
