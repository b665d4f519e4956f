using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The services the lobby's scene starts: its music and its sounds.
/// </summary>
public class ServicesTests
{
    /// <summary>
    /// Loading the lobby's scene hands its music and sound roots to the sound manager at the
    /// volumes of the player's settings, and the main theme starts at the music volume.
    /// </summary>
    [Fact]
    public void LobbyMusicStartsAtTheSettingsVolume()
    {
        using (var game = GameSession.Start())
        {
            var settings = game.Forms.AppConfig.Settings;
            settings.MusicValue = 0.4f;
            settings.SoundValue = 0.7f;
            Transform music = null;
            Transform sound = null;
            game.Lobby((root, frames) =>
            {
                music = GameSession.Node("MusicRoot", root).transform;
                foreach (var theme in new[] { "gameplay_1", "gameplay_2" })
                    GameSession.Node(theme, music, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip { name = theme };
                sound = GameSession.Node("SoundRoot", root).transform;
                GameSession.Node("tap", sound, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip { name = "tap" };
            });

            var playing = music.GetComponents<AudioSource>().Where(s => s.isPlaying).ToArray();
            Assert.Single(playing);
            Assert.StartsWith("gameplay_", playing[0].clip.name);
            Assert.True(playing[0].loop);
            Assert.Equal(0.4f, playing[0].volume);
            // The six sources the sound controller plays its sounds on come first.
            Assert.All(sound.GetComponents<AudioSource>().Take(6), s => Assert.Equal(0.7f, s.volume));
        }
    }
}
