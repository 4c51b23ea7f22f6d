using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : Singleton<AudioManager>
    {
        [SerializeField]
        private AudioSource audioSource;

        [SerializeField]
        private AudioSource sfxAudioSource;
        
        private const float MaxVolume = .5f;

        private bool isMusicTransitioning;

        private List<AudioClip> musicQueue;

        private AudioClip currentMusic;

        protected override void Awake()
        {
            base.Awake();

            musicQueue = new List<AudioClip>();
        }

        public void PlayMusic(AudioClip music)
        {
            if (currentMusic == music)
            {
                return;
            }

            musicQueue.Add(music);
        }

        public void StopMusic()
        {
            audioSource.Stop();
        }

        private IEnumerator PlayMusicCoroutine(AudioClip music)
        {
            if (isMusicTransitioning || currentMusic == music)
            {
                yield break;
            }

            isMusicTransitioning = true;

            if (currentMusic != null)
            {
                while (audioSource.volume > .1f)
                {
                    audioSource.volume -= audioSource.volume * .25f;
                    yield return null;
                }

                audioSource.volume = 0f;
            }

            audioSource.clip = music;
            audioSource.Play();

            while (audioSource.volume < .9f)
            {
                audioSource.volume += (1f - audioSource.volume) * .25f;
                yield return null;
            }

            audioSource.volume = 1f;
            currentMusic = music;
            isMusicTransitioning = false;
        }

        public void Play(AudioClip clip)
        {
            sfxAudioSource.PlayOneShot(clip);
        }

        public void Play(AudioClip clip, float volumeScale)
        {
            sfxAudioSource.PlayOneShot(clip, volumeScale);
        }

        public void MuteMusic()
        {
            audioSource.mute = true;
        }

        public void UnmuteMusic()
        {
            audioSource.mute = false;
        }

        public bool IsMusicMuted()
        {
            return audioSource.mute;
        }

        public void MuteSFX()
        {
            sfxAudioSource.mute = true;
        }

        public void UnmuteSFX()
        {
            sfxAudioSource.mute = false;
        }

        public bool IsSFXMuted()
        {
            return sfxAudioSource.mute;
        }

        private void Update()
        {
            if (musicQueue.Count > 0 && !isMusicTransitioning)
            {
                var music = musicQueue[0];
                StartCoroutine(PlayMusicCoroutine(music));
                musicQueue.RemoveAt(0);
            }
        }
    }
}
