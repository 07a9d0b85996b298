/*
 * Waits nine seconds from launch, past the splash screens, to the trial main menu with music
 * playing. Checks that AudioManager pauses and resumes a sound by name and plays music again after
 * stopping it.
 */
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Piratfisk.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashScreensPassToTheTrialMainMenu()
        {
            GameHost.Play(this, 1, "wait 9", () =>
            {
                Assert.IsType<MainMenuState>(PiratefishGame.CurrentState);
                Assert.True(GameSettings.IsTrial);
                Assert.True(AudioManager.Instance().IsMusicPlaying);
            });
        }

        [Fact]
        public void SoundsPauseAndResumeByNameAndStoppedMusicStartsAgain()
        {
            GameHost.Play(this, 1, "wait 9", () =>
            {
                AudioManager audio = AudioManager.Instance();
                // The Cue returned here is the one PauseSound and ResumeSound reach by name.
                Cue loop = audio.PlaySound("Ship_movement_loop");
                audio.PauseSound("Ship_movement_loop");
                Assert.True(loop.IsPaused);
                audio.ResumeSound("Ship_movement_loop");
                Assert.False(loop.IsPaused);

                audio.StopMusic();
                audio.PlayMusic("Menu", false);
                Assert.True(audio.IsMusicPlaying);
            });
        }
    }
}
