using UnityEngine;

/// <summary>
/// Plays the game's sound effects through the AudioSource on its object.
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// One clip for each enemy health index.
    /// </summary>
    [SerializeField]
    private AudioClip[] monsterAppearsClips;
    [SerializeField]
    private AudioClip monsterEatsWizardClip;

    public static SoundManager Instance
    {
        get; private set;
    }

    void Awake()
    {
        Instance = this;
    }

    public void PlayMonsterAppears(int healthIndex)
    {
        audio.PlayOneShot(monsterAppearsClips[healthIndex]);
    }

    public void PlayMonsterEatsWizard()
    {
        audio.PlayOneShot(monsterEatsWizardClip);
    }
}
