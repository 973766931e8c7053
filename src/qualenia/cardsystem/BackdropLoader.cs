/*
 * On Start, has the backdrop cross-fader load the BackdropLevel scene and apply BackdropSettings;
 * its Instance must already be set.
 */
using UnityEngine;

namespace qualenia.cardsystem {

    public class BackdropLoader : MonoBehaviour {
        [SerializeField]
        public string BackdropLevel = "Backdrop";

        [SerializeField]
        private Color BackdropSettings = Color.grey;

        void Start()
        {
            BackdropScreenCrossFade.Instance.LoadBackdrop(this.BackdropLevel, this.BackdropSettings);
        }
    }
}
