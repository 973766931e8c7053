/*
 * Each change is queued on a QualeniaAnimController as an action and runs when the controller
 * reaches it. Inside every change EndTop and Enter keep one order: the leaving mode is deactivated
 * before the next is activated, and its Exit animation is queued before the new mode's Enter. Top
 * is the last element of the list.
 */
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;

namespace qualenia.cardsystem
{
    /// <summary>
    /// A stack of input modes whose changes go through the animation queue, so a mode takes over
    /// only once the animations queued before it have played.
    /// </summary>
    public class InputModeBehaviour : MonoBehaviour
    {
        [SerializeField]
        private QualeniaAnimController animController;

        private readonly List<IQualeniaInputMode> _stack = new List<IQualeniaInputMode>();

        public QualeniaAnimController AnimController
        {
            get
            {
                if (animController == null)
                {
                    // Without a controller set in the inspector, the one on this object is used,
                    // or one is added.
                    animController = GetComponent<QualeniaAnimController>() ?? gameObject.AddComponent<QualeniaAnimController>();
                }
                return animController;
            }
        }

        public IQualeniaInputMode Top
        {
            get { return _stack.Count == 0 ? null : _stack[_stack.Count - 1]; }
        }

        public void Push(IQualeniaInputMode mode)
        {
            AnimController.Add(() =>
            {
                // The covered mode is deactivated but stays on the stack, and a later Pop
                // activates it again.
                if (Top != null) Top.Deactivate();
                Enter(mode);
            });
        }

        public void Pop()
        {
            AnimController.Add(() =>
            {
                // Popping an empty stack does nothing.
                if (_stack.Count == 0) return;
                EndTop();
                if (Top != null) Top.Activate();
            });
        }

        public void ReplaceTop(IQualeniaInputMode mode)
        {
            AnimController.Add(() =>
            {
                // The mode below the old top is not activated, since the new mode covers it at
                // once.
                if (_stack.Count > 0) EndTop();
                Enter(mode);
            });
        }

        /// <summary>
        /// Ends every mode and leaves only the given one.
        /// </summary>
        public void Reset(IQualeniaInputMode mode)
        {
            AnimController.Add(() =>
            {
                while (_stack.Count > 0) EndTop();
                Enter(mode);
            });
        }

        private void EndTop()
        {
            // Expects a non-empty stack; the mode is removed before Deactivate runs, so Top then
            // already names the mode below.
            var top = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            top.Deactivate();
            if (top.Exit != null) AnimController.Add(top.Exit);
        }

        private void Enter(IQualeniaInputMode mode)
        {
            _stack.Add(mode);
            mode.Activate();
            if (mode.Enter != null) AnimController.Add(mode.Enter);
        }
    }
}
