/*
 * Plays music and sound effects through one instance, AM.i, that survives scene loads. Music
 * alternates between two sources: a crossfade loads the new clip into the idle source and fades it
 * in while the active one fades out. It then stops the old source and flips
 * firstMusicSourcePlaying, which is true while musicSource1 holds the current track. FADING lets
 * only one fade run at a time, so a play or stop request made during a fade is dropped. The
 * toggles flip the on/off values in X.i, save them and reapply them through InitAudio.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;

// SOUNDS

public class AM : MonoBehaviour
{
    public static AM i;

    public AudioSource musicSource1;
    public AudioSource musicSource2;
    public AudioSource soundSource;

    [Space]
    public AudioClip musicMenu, music1, music2, musicResult;
    public AudioClip buttonSound;

    [Space]
    public AudioClip[] sounds;

    // ФАДИНГ
    [Space]
    public bool firstMusicSourcePlaying = false;
    public bool firstMusicPlaying;
    bool FADING = false;

    void Awake()
    {
        // A later copy is destroyed at once, leaving the first instance as the only one.
        if (i)
        {
            DestroyImmediate(gameObject);
            return;
        }
        i = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Copies the saved settings onto the sources: music off disables both music sources, and
    /// sounds off disables the effects source.
    /// </summary>
    public void InitAudio()
    {
        if (!X.i.music)
        {
            musicSource1.enabled = false;
            musicSource2.enabled = false;
        }
        else
        {
            musicSource1.enabled = true;
            musicSource2.enabled = true;
        }

        if (!X.i.sounds)
        {
            soundSource.enabled = false;
        }
        else
        {
            soundSource.enabled = true;
        }
    }

    public void ToggleSound()
    {
        X.i.sounds = !X.i.sounds;
        X.i.SaveMinimal();
        InitAudio();
    }

    public void ToggleMusic()
    {
        X.i.music = !X.i.music;
        X.i.SaveMinimal();
        InitAudio();
        // Turning music off also starts a fade-out of the active source, after InitAudio has
        // already disabled both sources.
        if (!X.i.music) StopMusic();
    }

    public void PlayButtonSound()
    {
        if (!X.i.sounds) return;
        soundSource.PlayOneShot(buttonSound);
    }

    public void PlayMenuMusic(float fade = 0.2f)
    {
        if (!X.i.music) return;
        StartCoroutine(CrossFadeMusic(musicMenu, fade));
    }

    public void PlayGameMusic(float fade = 0.5f)
    {
        if (!X.i.music) return;
        // Random.value above 0.5 picks music1 and anything else picks music2, so each track has
        // about even odds.
        if (Random.value > 0.5f)
        {
            StartCoroutine(CrossFadeMusic(music1, fade));
        }
        else
        {
            StartCoroutine(CrossFadeMusic(music2, fade));
        }
    }

    public void PlayResultMusic(float fade = 0.5f)
    {
        if (!X.i.music) return;
        // The result track is not looped, so it plays once.
        StartCoroutine(CrossFadeMusic(musicResult, fade, false));
    }

    public void StopMusic()
    {
        StartCoroutine(FadeOutMusic());
    }

    IEnumerator FadeOutMusic()
    {
        if (FADING) yield break;

        FADING = true;

        // Stopping uses a fixed 0.05 s fade, not a caller's time, so the source is stopped 0.1 s
        // after the call.
        float time = 0.05f;

        if (firstMusicSourcePlaying)
        {
            DOTween.To(() => musicSource1.volume, x => musicSource1.volume = x, 0, time).SetEase(Ease.Linear);
            yield return new WaitForSeconds(time + 0.05f);
            musicSource1.Stop();
            musicSource1.clip = null;
            // The flag moves to the other source, so the next crossfade loads the source that was
            // just emptied.
            firstMusicSourcePlaying = false;
        }
        else
        {
            DOTween.To(() => musicSource2.volume, x => musicSource2.volume = x, 0, time).SetEase(Ease.Linear);
            yield return new WaitForSeconds(time + 0.05f);
            musicSource2.Stop();
            musicSource2.clip = null;
            firstMusicSourcePlaying = true;
        }

        FADING = false;
    }

    IEnumerator CrossFadeMusic(AudioClip newClip, float time = 1, bool loop = true)
    {
        if (FADING) yield break;

        FADING = true;

        // Example: with the flag false at start, the first call loads newClip into musicSource1
        // and fades the empty musicSource2 to 0. After 0.55 s with the default game fade it sets
        // the flag true.
        if (firstMusicSourcePlaying)
        {
            musicSource2.clip = newClip;
            musicSource2.volume = 0;
            musicSource2.loop = loop;
            musicSource2.Play();

            DOTween.To(() => musicSource1.volume, x => musicSource1.volume = x, 0, time).SetEase(Ease.Linear);
            DOTween.To(() => musicSource2.volume, x => musicSource2.volume = x, 1, time).SetEase(Ease.Linear);

            // The extra 0.05 s lets both tweens finish before the old source is stopped and its
            // clip cleared.
            yield return new WaitForSeconds(time + 0.05f);
            musicSource1.Stop();
            musicSource1.clip = null;
            firstMusicSourcePlaying = false;
        }
        else
        {
            musicSource1.clip = newClip;
            musicSource1.volume = 0;
            musicSource1.loop = loop;
            musicSource1.Play();

            DOTween.To(() => musicSource2.volume, x => musicSource2.volume = x, 0, time).SetEase(Ease.Linear);
            DOTween.To(() => musicSource1.volume, x => musicSource1.volume = x, 1, time).SetEase(Ease.Linear);

            yield return new WaitForSeconds(time + 0.05f);
            musicSource2.Stop();
            musicSource2.clip = null;
            firstMusicSourcePlaying = true;
        }

        FADING = false;
    }

    public void PlaySound(S sound, float volume = 1.0f)
    {
        if (!X.i.sounds) return;
        // The value of sound cast to int indexes the sounds array, so the array must follow that
        // order.
        soundSource.PlayOneShot(sounds[(int)sound], volume);
    }
}
