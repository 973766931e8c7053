/*
 * Runs a two-part countdown shown in one text field: a per-move budget that is reset to three
 * minutes whenever ticking is enabled, and a main clock that is set from outside. Update subtracts
 * real elapsed time at most every tenth of a second. UpdateSeconds clamps the counters, formats
 * the text and decides when a looping frame-colour warning starts. SetStatus stops that warning
 * and turns the display white or grey.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using TMPro;

public class BattleboardTimerManager : MonoBehaviour {

	public float inColorTime		= 0.25f;
	
	public float outColorTime		= 0.2f;

	public TextMeshProUGUI mainTimer;
	public Image	frameImage;
	
	public Color inColor;
	public Color outColor;

	private bool			_allowTicking		= false;
	private float			_lastTimerTick		= 0f;
	private float			_currentMoveSeconds	= 0f;
	private float			_currentMainSeconds	= 0f;
	private float			_timerTickDelta		= 0.1f;
	private Sequence		_warningAnimSequence	= null;

	public float Seconds{
		get { 
			return _currentMainSeconds; 
		}
	}

	public void SetStatus(bool isActive){
		if( _warningAnimSequence != null){
			_warningAnimSequence.Kill(false);
			_warningAnimSequence = null;
		}
		
		_allowTicking = isActive;

		if( _allowTicking ){
			ResetMovesSeconds();
		}

		SetStatusColors(_allowTicking);
	}

	public void ResetMovesSeconds(){
		//setting move timer to 3 minutes
		this._currentMoveSeconds = 3 * 60;
		UpdateSeconds();
	}

	public void SetMainTime(float seconds){
		this._currentMainSeconds = seconds;
		UpdateSeconds();
	}
	

	void Update () {
		// This uses unscaled real time, so changing Time.timeScale does not slow the clock. A tick
		// happens only after more than 0.1 s has passed since _lastTimerTick.
		if (!_allowTicking || _lastTimerTick + _timerTickDelta >= Time.realtimeSinceStartup) return;

		_currentMoveSeconds -= Time.realtimeSinceStartup - _lastTimerTick;
		_currentMainSeconds -= Time.realtimeSinceStartup - _lastTimerTick;

		UpdateSeconds();
	}
	
	void UpdateSeconds(){

		// When either counter reaches zero, it is clamped and ticking stops. The warning then
		// cannot start, because StartWarningAnimation requires ticking.
		if( _currentMoveSeconds < 0 ){
			_currentMoveSeconds = 0f;
			_allowTicking = false;
		}
		if( _currentMainSeconds < 0 ){
			_currentMainSeconds = 0f;
			_allowTicking = false;
		}

		// The tick time is stamped here, and SetMainTime and ResetMovesSeconds also pass through
		// this method. As a result, time spent idle is not subtracted on the next Update.
		_lastTimerTick = Time.realtimeSinceStartup;
		int minutes = (int)(_currentMainSeconds / 60);
		int seconds = (int)(_currentMainSeconds % 60);
		mainTimer.text = string.Format("{0:00}:{1:00}",minutes,seconds);
		
		// While more than three minutes of main time remain, the last minute of the move budget
		// replaces the main clock in the display. For example, main 250 s with move 42 s shows
		// '00:42' instead of '04:10'.
		if (this._currentMoveSeconds <= 60f && this._currentMainSeconds > 3*60) {
			minutes = (int)(this._currentMoveSeconds / 60);
			seconds = (int)(this._currentMoveSeconds % 60);
			mainTimer.text = string.Format("{0:00}:{1:00}",minutes,seconds);
		}

		if (this._currentMoveSeconds <= 60f || this._currentMainSeconds < 60f){
			this.StartWarningAnimation();
		}
	}
	
	void SetStatusColors(bool isActive){
		frameImage.color = isActive ? Color.white : Color.grey;
		mainTimer.color = isActive ? Color.white : Color.grey;
	}

	void StartWarningAnimation()
	{
		if( _warningAnimSequence != null || !_allowTicking)
			return;

		DoWarningAnimation();
	}

	void DoWarningAnimation(){
		mainTimer.color = inColor;
        // Each pass ends by calling this method again, which builds a fresh sequence. The flash
        // therefore repeats until SetStatus kills the current sequence.
        _warningAnimSequence = DOTween.Sequence();
		_warningAnimSequence.Append(frameImage.DOColor(inColor,  inColorTime));
		_warningAnimSequence.Append(frameImage.DOColor(outColor, outColorTime));
		_warningAnimSequence.AppendCallback(DoWarningAnimation);
	}
}
