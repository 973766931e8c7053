/*
 * Plays background music through two AudioSources that swap roles after every cross-fade, and
 * keeps the saved music and effect volumes in step with an AudioMixer. SetPlaylist goes through an
 * ActionQueue, so playlist changes and their cross-fades run one after another. A coroutine
 * started in Start picks a random track whenever the main source has stopped and no queued change
 * is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using qualenia.Functional;
using com.belvaro;



public class MusicMan : MonoBehaviour
{
    public AudioSource source1;
    public AudioSource source2;
    
    [NonSerialized] private AudioSource _mainSource;
    [NonSerialized] private AudioSource _crossSource;

    private ActionQueue _queue;
    
    public AudioMixer mixer;
    private const string musicMixerParameter = "MusicVolume";
    private const string sfxMixerParameter = "SfxVolume";
    private const string ambientMixerParameter = "AmbientVolume";
        
    private PrefFloat _isMusicOn = new PrefFloat("sound.musicVolume", false, 1f);
    private PrefFloat _isSfxOn = new PrefFloat("sound.sfxVolume", false, 1f);

    private MusicInfo[] _playList = new MusicInfo[0];
    public float MusicVolume
    {
        get => _isMusicOn.Value;
        set
        {
            float v = Mathf.Clamp01(value);
            _isMusicOn.Value = v;
            mixer.SetFloat(musicMixerParameter, LogScale(v, -80, 0));
            // Ambient follows music at 80% of its linear level; music at 1 gives ambient
            // log10(8.2) ≈ 0.91 on the curve, about -6.9 dB.
            mixer.SetFloat(ambientMixerParameter, LogScale(v * .8f, -80, 0));
        }
    }
        
    public float SfxVolume
    {
        get => _isSfxOn.Value;
        set
        {
            float v = Mathf.Clamp01(value);
            _isSfxOn.Value = v;
            mixer.SetFloat(sfxMixerParameter, LogScale(v, -80, 0));
        }
    }

    public float CrossFadeTime = 2;

    void Awake()
    {
        _queue = new ActionQueue(this);
        _mainSource = source1;
        _crossSource = source2;
    }

    void Start()
    {
        // Writing the stored values back through the setters pushes them to the mixer.
        MusicVolume = _isMusicOn.Value;
        SfxVolume = _isSfxOn.Value;

        StartCoroutine(CheckEnded());
    }
    
    // 0 -- 1 -> -80, 0 db    
    private static float LogScale(float v, float min, float max) {
        // Maps 0..1 onto 1..10 and takes log10, giving 0..1 on a log curve; v=0.5 gives log10(5.5)
        // ≈ 0.74, so about -20.8 dB, and v=0 gives -80.
        float scale0To1 = Mathf.Log10(Mathf.Lerp(1f, 10f, Mathf.Clamp01(v)));
        return Mathf.Lerp(min, max, scale0To1);
    }

    void PlayNext(MusicInfo music)
    {
        // Switches the main source straight to the track with no fade.
        _mainSource.volume = music.volume;
        _mainSource.clip = music.clip;
        _mainSource.Play();
    }

    static Option<MusicInfo> SelectRandom(MusicInfo[] list, AudioClip exclude)
    {
        if (list.Length == 0)
        { return Option<MusicInfo>.None; }

        // A one-entry list returns that entry even if it is the excluded clip; otherwise the
        // excluded clip is filtered out, and if every entry uses it the result is None.
        if (list.Length == 1)
        { return Option.Some(list[0]); }

        var choices = list.Where(l => l.clip != exclude).ToArray();
        return choices.Length >= 1 ? Option.Some(choices[UnityEngine.Random.Range(0, choices.Length)]) : Option<MusicInfo>.None;
    }

    void PlayNext()
    {
        SelectRandom(_playList, _mainSource.clip).MatchAction(
            m => PlayNext(m)
        );
    }

    IEnumerator SetPlayListRoutine(MusicInfo[] playlist)
    {
        _playList = playlist;
        // A still-playing clip that is also in the new list keeps playing; otherwise a different
        // random track is cross-faded in.
        if (_mainSource.isPlaying && playlist.Any(m => m.clip == _mainSource.clip))
        {
            // Don't change anything, because the current clip has been found in the new playlist.
        }
        else
        {
            var next = SelectRandom(_playList, _mainSource.clip);
            if (next.IsSome)
            {
                yield return StartCoroutine(CrossFadeRoutine(next.Value));
            }
                
        }
    }
    
    public void SetPlaylist(MusicInfo[] list)
    {
        _queue.Add(() => SetPlayListRoutine(list));
    }

    IEnumerator CrossFadeRoutine(MusicInfo music)
    {
        float mainStart = _mainSource.volume;
        float endTime = Time.time + CrossFadeTime;
        _crossSource.volume = 0;
        _crossSource.clip = music.clip;
        _crossSource.Play();
        while (true)
        {
            // t runs from 0 to 1 over CrossFadeTime; with 2 s and 0.5 s elapsed, t = 1 - 1.5/2 =
            // 0.25.
            float t = 1 - (endTime - Time.time) / CrossFadeTime;
            if (t >= 1)
            { break; }

            _mainSource.volume = Mathf.Lerp(mainStart, 0, t);
            _crossSource.volume = Mathf.Lerp(0, music.volume, t);
            yield return null;
        }

        _mainSource.volume = 0;
        _mainSource.Stop();
        _crossSource.volume = music.volume;

        // Swapping makes the source now playing the main one for the next fade and for CheckEnded.
        _mainSource = (_mainSource == source1) ? source2 : source1;
        _crossSource = (_crossSource == source1) ? source2 : source1;
    }

    IEnumerator CheckEnded()
    {
        while (true)
        {
            // Skipping while the queue runs keeps a random track from starting in the middle of a
            // playlist cross-fade.
            if (!_mainSource.isPlaying && !_queue.IsRunning){ PlayNext(); }
            yield return new WaitForSeconds(1f);
        }
    }

}
