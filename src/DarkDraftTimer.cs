/*
 * Counts a move time down in real seconds, shows it as mm:ss and calls a callback when it runs
 * out.
 */
using System;
using UnityEngine;

public class DarkDraftTimer : MonoBehaviour
{
	public TMPro.TextMeshProUGUI timerText;
	private bool _allowTicking;
    private float _timerTickDelta = 0.2f;
	private float _lastTimerTick;
	private float _currentMoveSeconds;
	private float _secondsVisualLimit;
	private Action _timeOutAction;

	public void Init(float startValue, float secondsVisualLimit, Action onTimeOut)
	{
		_currentMoveSeconds = startValue;
		_secondsVisualLimit = secondsVisualLimit;
		_timeOutAction = onTimeOut;
		UpdateSeconds();
        _allowTicking = true;
	}

    void Update()
    {
        // Steps at most every 0.2 s of real time, which Time.timeScale does not affect. The whole
        // gap since the last step is subtracted, including any time the component spent disabled.
        if(_allowTicking && _lastTimerTick + _timerTickDelta < Time.realtimeSinceStartup)
        {
            _currentMoveSeconds -= (Time.realtimeSinceStartup - _lastTimerTick);
            UpdateSeconds();
        }
    }

	private void UpdateSeconds()
	{
		if(_currentMoveSeconds < 0)
		{
			_currentMoveSeconds = 0;
			_allowTicking = false;
			if (_timeOutAction != null)
			{
				_timeOutAction();
			}
		}
		_lastTimerTick = Time.realtimeSinceStartup;
		var timer = _currentMoveSeconds;
		// A positive limit caps only the display: 125 s with a limit of 60 shows 01:00, and
		// without it 02:05.
		if (timer > _secondsVisualLimit && _secondsVisualLimit > 0) 
		{
			timer = _secondsVisualLimit;
		}
		var mn = (int) (timer / 60);
		var sec = (int) (timer % 60);
		timerText.text = string.Format("{0:00}:{1:00}", mn, sec);
	}

	void OnDisable()
	{
		_allowTicking = false;
	}

	void OnEnable()
	{
        _allowTicking = true;
	}
}
