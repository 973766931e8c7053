/*
 * Holds the transition mode and duration for an accordion group. The required vertical layout,
 * size fitter and toggle group components are added by Unity together with this one.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    [RequireComponent(typeof(VerticalLayoutGroup))]
    [RequireComponent(typeof(ContentSizeFitter))]
    [RequireComponent(typeof(ToggleGroup))]
    public class Accordion : MonoBehaviour
    {
        /// <summary>
        /// the transition mode for this accordion
        /// </summary>
        public enum Transition
        {
            Instant,
            Tween,
        };

        /// <summary>
        /// Instant is the default. The 0.3 second duration is only stored here and is read through
        /// transitionDuration.
        /// </summary>
        [SerializeField] private Transition m_Transition = Accordion.Transition.Instant;
        [SerializeField] private float m_TransitionDuration = 0.3f;

        public Accordion.Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }
    }
}
