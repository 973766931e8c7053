/*
 * Plays one AudioSource through an intro track and then random tracks from musicClips, chaining
 * each track to the next from a coroutine that waits for it to end. Music and effect volumes are
 * stored as prefs and converted to mixer decibels. A stored paused flag stops the chain from
 * starting new tracks.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace com.belvaro
{
    public class MusicController : MonoBehaviour
    {
        public MusicInfo introMusic;
        public MusicInfo[] musicClips;
        public AudioSource source;
        public AudioMixer mixer;

        private static MusicController _instance;

        public string musicMixerParameter = "MusicVolume";
        public string sfxMixerParameter = "SfxVolume";
        public string ambientMixerParameter = "AmbientVolume";
        
        /// <summary>
        /// The two volume keys are the same strings MusicMan uses; the paused flag has its own key.
        /// </summary>
        private PrefBool _mPaused = new PrefBool("sound.musicPaused", false, false);
        private PrefFloat _isMusicOn = new PrefFloat("sound.musicVolume", false, 1f);
        private PrefFloat _isSfxOn = new PrefFloat("sound.sfxVolume", false, 1f);

        
        public static MusicController Instance
        {
            get
            {
                // Searches again whenever the cache is null, including after the cached object is
                // destroyed.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<MusicController>();
                }
                return _instance;
            }
        }
        
        // 0 -- 1 -> -80, 0 db    
        private static float LogScale(float v, float min, float max) {
            // v=0.25 maps to log10(3.25) ≈ 0.51, giving about -39 dB; 0 and 1 give -80 and 0 dB.
            float scale0To1 = Mathf.Log10(Mathf.Lerp(1f, 10f, Mathf.Clamp01(v)));
            return Mathf.Lerp(min, max, scale0To1);
        }
        
        public float MusicVolume
        {
            get => _isMusicOn.Value;
            set
            {
                float v = Mathf.Clamp01(value);
                _isMusicOn.Value = v;
                mixer.SetFloat(musicMixerParameter, LogScale(v, -80, 0));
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
        
        public void Start()
        {
            MusicVolume = _isMusicOn.Value;
            SfxVolume = _isSfxOn.Value;
            
            // The intro plays first; when it ends, PlayMusic calls PlayNext, which moves on to
            // musicClips.
            if (introMusic != null)
            {
                StartCoroutine(PlayMusic(introMusic));
            }
            else
            {
                if (musicClips.Length > 0)
                {
                    PlayNext();
                }
            }
        }

        public void PlayOverride(AudioClip clip)
        {
            PlayOverride(clip, 1);
        }
        
        public void PlayOverride(AudioClip inclip, float invol)
        {
            // Starts a separate playback coroutine that replaces what the source is playing and
            // resumes random playback once the clip ends.
            StartCoroutine(PlayMusic(new MusicInfo
            {
                id = "override",
                clip = inclip,
                volume = invol,
            }));
        }
        
        private void PlayNext()
        {
            if (musicClips.Length == 1)
            {
                StartCoroutine(PlayMusic(musicClips[0]));
            }
            else if (musicClips.Length > 1)
            {
                // Finds the entry whose clip is playing, or null, then redraws until the pick is a
                // different entry; when nothing matches, the first draw is taken.
                var currentlyPlayingClip = musicClips.FirstOrDefault(x => x.clip == source.clip);
                while (true)
                {
                    MusicInfo selected = musicClips[UnityEngine.Random.Range(0, musicClips.Length)];
                    if (selected != currentlyPlayingClip)
                    {
                        StartCoroutine(PlayMusic(selected));
                        break;
                    }
                }
            }
        }

        private IEnumerator PlayMusic(MusicInfo music)
        {
            // While the paused flag is set, the coroutine exits before touching the source, ending
            // the chain of tracks.
            if (_mPaused.Value)
            {
                yield break;
            }
            source.Stop();
            source.clip = music.clip;
            source.volume = music.volume;
            source.Play();

            // pause while waiting for clip to finish
            if (music.clip != null)
            {
                // Waits the clip's length, then polls each frame until the source reports not
                // playing before moving to the next track.
                yield return new WaitForSeconds(music.clip.length);
            }

            while (source.isPlaying)
            {
                yield return null;
            }
            PlayNext();
        }

        public void Pause()
        {
            source.Pause();
            _mPaused.Value = true;
        }

        public void UnPause()
        {
            _mPaused.Value = false;
            source.UnPause();
        }
    }
}
