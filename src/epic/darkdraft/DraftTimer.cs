/*
 * Countdown MonoBehaviour: StartTimer sets an end time and enables updates, and each frame shows
 * the whole seconds left. At zero the stored callback runs once, is cleared, and the component
 * disables itself.
 */
using System;

using UnityEngine;
using TMPro;
using com.belvaro;

namespace epic.darkdraft {
    public class DraftTimer : MonoBehaviour {
        public TextMeshProUGUI text;

        private float endTime;
        private Action onZero;
        private bool mStarted = false;

        public void Awake() {
        }

        public void StartTimer(float timeLeft) {
            endTime = Time.time + timeLeft;
            mStarted = true;
            enabled = true;
        }

        public void SetOnZero(Action act) {
            onZero = act;
        }

        public float GetTimeLeft(float now) {
            return endTime - Time.time;
        }

        public void Update() {
            if (!mStarted) {
                enabled = false;
            }
            var left = GetTimeLeft(Time.time);
            if (left <= 0f) {
                text.text = 0.ToString();

                // Without a callback, the display stays at 0 and the component stays enabled.
                if (onZero != null) {
                    Debug.Log("DraftTimer=0");
                    onZero();
                    onZero = null;
                    enabled = false;
                }
            }
            else {
                // The cast truncates, so 4.7 seconds shows as 4.
                text.text = $"{(int)left}";
            }
        }
    }

}
