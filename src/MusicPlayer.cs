using UnityEngine;

/// <summary>
/// Plays the background music set on the AudioSource of its object.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    /// <summary>
    /// Starts the music again from its beginning.
    /// </summary>
    public void NewGameWasInitialized()
    {
        audio.Stop();
        audio.Play();
    }

    public static MusicPlayer FindInstance()
    {
        return UnityHelper.FindFirstActiveInstance<MusicPlayer>();
    }
}
