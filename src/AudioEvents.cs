/*
 * Owns the ship's looping sound cues and switches them between playing and paused. The constructor
 * starts each cue through AudioManager.PlaySound and pauses it at once, so later calls only resume
 * or pause existing cues. StartShipMovementLoop is the exception, because it replaces its cue.
 * AudioManager.Instance must be able to create the audio engine when this constructor runs.
 */
using Microsoft.Xna.Framework.Audio;

namespace Piratfisk
{
    class AudioEvents
    {
        Cue m_movementLoop;
        Cue m_NoBellsLoop;
        Cue m_OneBellLoop;
        Cue m_TwoBellsLoop;
        Cue m_ThreeBellsLoop;
        Cue m_FourBellsLoop;
        Cue m_FiveBellsLoop;

        public AudioEvents()
        {
            
            m_movementLoop = AudioManager.Instance().PlaySound("Ship_movement_loop");
            m_movementLoop.Pause();
            
            m_NoBellsLoop = AudioManager.Instance().PlaySound("Ship_Loop_No_Bells");
            m_NoBellsLoop.Pause();

            m_OneBellLoop = AudioManager.Instance().PlaySound("Ship_Loop_One_Bell");
            m_OneBellLoop.Pause();

            m_TwoBellsLoop = AudioManager.Instance().PlaySound("Ship_Loop_Two_Bells");
            m_TwoBellsLoop.Pause();

            m_ThreeBellsLoop = AudioManager.Instance().PlaySound("Ship_Loop_Three_Bells");
            m_ThreeBellsLoop.Pause();

            m_FourBellsLoop = AudioManager.Instance().PlaySound("Ship_Loop_Four_Bells");
            m_FourBellsLoop.Pause();

            m_FiveBellsLoop = AudioManager.Instance().PlaySound("Ship_Loop_Five_Bells");
            m_FiveBellsLoop.Pause();
        }

        public void StartShipMovementLoop()
        {
            // Stopping and disposing the old cue before requesting a new one restarts the movement
            // sound from its beginning rather than resuming where it paused. The field then holds
            // the new cue.
            m_movementLoop.Stop(AudioStopOptions.Immediate);
            m_movementLoop.Dispose();
            m_movementLoop = AudioManager.Instance().PlaySound("Ship_movement_loop");
        }

        public void PauseShipMovementLoop()
        {
            m_movementLoop.Pause();
        }

        public void ResumeShipMovementLoop()
        {
            m_movementLoop.Resume();
        }

        public void StartBellLoops()
        {
            // After these calls the no-bells and four-bells loops are running and the other four
            // are paused.
            m_NoBellsLoop.Resume();
            m_OneBellLoop.Pause();
            m_TwoBellsLoop.Pause();
            m_ThreeBellsLoop.Pause();
            m_FourBellsLoop.Pause();
            m_FiveBellsLoop.Pause();
            m_FourBellsLoop.Resume();
        }

        public void PauseBellLoops()
        {
            m_NoBellsLoop.Pause();
            m_OneBellLoop.Pause();
            m_TwoBellsLoop.Pause();
            m_ThreeBellsLoop.Pause();
            m_FourBellsLoop.Pause();
            m_FiveBellsLoop.Pause();
        }

        public void ResumeBellLoops()
        {
            // Only the no-bells loop is resumed here; the other bell loops stay paused.
            m_NoBellsLoop.Resume();
        }

        public void StartDistortLoop()
        {

        }
    }
}
