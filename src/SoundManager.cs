using UnityEngine;

// Sound effects, and the music and sound switches kept in PlayerPrefs (on by default).
public static class SoundManager
{
    public static bool MusicEnabled
    {
        get => PlayerPrefs.GetInt("Musicentertainment010417", 1) == 1;
        set => PlayerPrefs.SetInt("Musicentertainment010417", value ? 1 : 0);
    }

    public static bool SoundEnabled
    {
        get => PlayerPrefs.GetInt("Soundentertainment010417", 1) == 1;
        set => PlayerPrefs.SetInt("Soundentertainment010417", value ? 1 : 0);
    }

    public static void PlaySound(string name)
    {
        if (SoundEnabled) AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("Sounds/" + name), Vector3.zero);
    }
}
