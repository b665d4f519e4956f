/*
 * Holds the scene's sound and music controllers and tears both down in Dispose, which first
 * destroys each controller's AudioSources and then the component itself; both controllers must
 * have been set beforehand.
 */
using UnityEngine;

internal class SoundManager
{
    public SoundManager()
    {
    }

    public SoundSourceController SoundSourceController { get; private set; }

    public LobbyMusicSourceController MusicSourceController { get; private set; }

    public void SetSoundSource(SoundSourceController ssc)
    {
        SoundSourceController = ssc;
    }

    public void SetMusicSource(LobbyMusicSourceController msc)
    {
        this.MusicSourceController = msc;
    }


public void Dispose()
    {
        SoundSourceController.Destroy();
        Object.DestroyImmediate(SoundSourceController);
        SoundSourceController = null;

        MusicSourceController.Destroy();
        Object.DestroyImmediate(MusicSourceController);
        MusicSourceController = null;
    }
}
