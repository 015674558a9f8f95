using UnityEngine;

using LorbeRel;

/// <summary>
/// Plays the background music (looping) and one sound effect at a time, each on its own
/// AudioSource of this object.
/// </summary>
public class SoundManager : ManagerBehaviour<SoundManager>, ISoundManager
{
    private AudioSource _bgm;
    private AudioSource _sfx;

    protected override void Awake()
    {
        if (!_instance) _instance = this;
        _bgm = gameObject.AddComponent<AudioSource>();
        _bgm.loop = true;
        _sfx = gameObject.AddComponent<AudioSource>();
    }

    public AudioSource BGMSource { get { return _bgm; } }
    public AudioSource SFXSource { get { return _sfx; } }

    public void PlayBGM(AudioClip clip)
    {
        _bgm.clip = clip;
        _bgm.Play();
    }

    public void StopBGM()
    {
        _bgm.Stop();
    }

    public void PlaySFX(AudioClip clip)
    {
        _sfx.clip = clip;
        _sfx.Play();
    }

    public void StopSFX()
    {
        _sfx.Stop();
    }
}
