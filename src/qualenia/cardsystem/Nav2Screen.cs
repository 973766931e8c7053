/*
 * Connects each screen scene to the shared Nav2Manager: Awake registers the scene, then Start
 * fires Initialize and runs the start action stored for the top stack entry. PushScreen and
 * PopScreen just forward to the manager.
 */
using UnityEngine;
using UnityEngine.Events;
using qualenia.uxml;

namespace qualenia.cardsystem {

    public sealed class Nav2Screen : MonoBehaviour {
        public Nav2ScreenType ScreenType;
        public Nav2Manager NavManager;
        public UnityEvent Initialize;
        public UnityEvent DefaultStartEvent;

        private void Awake() {
            NavManager.Initialize(this);
        }

        private void Start() {
            Initialize.Invoke();
            NavManager.StartScreen(this);
        }

        public void DefaultStart() {
            DefaultStartEvent.Invoke();
        }

        public void PushScreen(string screen)
        {
            NavManager.PushScreen(screen);
        }

        public void PopScreen()
        {
            NavManager.PopScreen();
        }
    }
}
