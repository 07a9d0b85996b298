using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Piratfisk
{
    /// <summary>
    /// Process-wide singleton reached through Instance(); the constructor is private.
    /// </summary>
    class AudioManager
    {
        static AudioManager s_instance;
        private AudioEngine m_audioEngine;
        private SoundBank m_soundBank;
        private WaveBank m_waveBank;
        private Cue m_currentMusic;
        private string m_currentMusicName;
        private Dictionary<string, Cue> m_sounds = new Dictionary<string, Cue>(); // the last cue played by each name
        AudioCategory m_effectCategory;
        AudioCategory m_musicCategory;

        public bool IsMusicPlaying { get { return m_currentMusic != null && m_currentMusic.IsPlaying; } }
        /// <summary>
        /// True when no music cue exists, so callers treat "nothing loaded" as paused.
        /// </summary>
        public bool IsMusicPaused { get { return m_currentMusic == null || m_currentMusic.IsPaused; } }

        private AudioManager()
        {
            // The engine must exist before the banks, which take it as an argument. The paths are
            // relative to the working directory.
            m_audioEngine = new AudioEngine("Content\\xact.xgs");
            m_soundBank = new SoundBank(m_audioEngine, "Content\\Sound Bank.xsb"); //Contains cues
            m_waveBank = new WaveBank(m_audioEngine, "Content\\Wave Bank.xwb"); //Contains sound files

            m_effectCategory = m_audioEngine.GetCategory("Default");
            m_musicCategory = m_audioEngine.GetCategory("Music");

            m_currentMusic = null;
        }

        /// <summary>
        /// Plays music. If there is a music already playing, the old music will be stopped immediate.
        /// </summary>
        public void PlayMusic(string music)
        {
            // A cue that is playing or paused is stopped before Dispose. A cue that never played
            // or has already stopped is disposed directly.
            if (m_currentMusic != null)
            {
                if (m_currentMusic.IsPlaying || m_currentMusic.IsPaused)
                    m_currentMusic.Stop(AudioStopOptions.Immediate);
                m_currentMusic.Dispose();
            }
            
            m_currentMusic = m_soundBank.GetCue(music);
            m_currentMusicName = music;
            m_currentMusic.Play();
        }
        /// <summary>
        /// Plays music only if the wish music is not already playing OR the restart flag is set.
        /// </summary>
        /// <param name="music">Track to be played</param>
        /// <param name="restart">If restart flag is set, the music will ALWAYS be restarted. Else it will only be restarted if the music is not already playing.</param>
        internal void PlayMusic(string music, bool restart)
        {
            if (restart)
            {
                PlayMusic(music);
                return;
            }

            // The same track is left untouched only while it is actually playing. A paused or
            // stopped cue with the same name is replaced and starts again from the beginning.
            if (m_currentMusicName != music || !IsMusicPlaying)
            {
                if (m_currentMusic != null)
                {
                    if (m_currentMusic.IsPlaying || m_currentMusic.IsPaused)
                        m_currentMusic.Stop(AudioStopOptions.Immediate);
                    m_currentMusic.Dispose();
                }

                m_currentMusic = m_soundBank.GetCue(music);
                m_currentMusicName = music;
                m_currentMusic.Play();
            }
        }

        public void StopMusic()
        {
            if (m_currentMusic == null)
                return;
            // AsAuthored lets the cue finish its release as set up in the XACT project, rather
            // than cutting it off.
            m_currentMusic.Stop(AudioStopOptions.AsAuthored);
        }
        public void StopMusicImmediate()
        {
            if (m_currentMusic == null)
                return;
            m_currentMusic.Stop(AudioStopOptions.Immediate);
        }

        public void PauseMusic()
        {
            if (m_currentMusic == null)
                return;

            m_currentMusic.Pause();
        }
        public void ResumeMusic()
        {
            if (m_currentMusic == null)
                return;

            m_currentMusic.Resume();
        }

        public Cue PlaySound(string sound)
        {
            Cue cue = m_soundBank.GetCue(sound);
            cue.Play();
            // Only the newest cue per name is kept. An earlier cue with the same name keeps
            // playing but can no longer be reached through PauseSound or ResumeSound.
            m_sounds[sound] = cue;
            return cue; //Store the cue to be able to stop the sound
        }

        public void PauseSound(string sound)
        {
            Cue cue;
            if (m_sounds.TryGetValue(sound, out cue) && cue.IsPlaying)
                cue.Pause();
        }
        public void ResumeSound(string sound)
        {
            Cue cue;
            if (m_sounds.TryGetValue(sound, out cue) && cue.IsPaused)
                cue.Resume();
        }

        /// <summary>
        /// Call this once per frame. The XACT engine needs Update to advance cues and to apply
        /// category volume changes.
        /// </summary>
        public void Update()
        {
            m_audioEngine.Update();
        }

        /// <summary>
        /// Creates and/or returns the instance of the audio manager. Only way to get ahold of the soundmanager.
        /// </summary>
        public static AudioManager Instance()
        {
            // The first call loads the engine and both banks from disk, so the content files must
            // be present by then.
            if (s_instance == null)
            {
                s_instance = new AudioManager();
            }
            return s_instance;
        }

        /// <summary>
        /// Set volume from 0f to 1f.
        /// </summary>
        public void SetEffectVolume(float volume)
        {
            // Applies to every cue in the "Default" category.
            m_effectCategory.SetVolume(volume);
        }

        /// <summary>
        /// Set volume from 0f to 1f.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            m_musicCategory.SetVolume(volume);
        }
    }
}
