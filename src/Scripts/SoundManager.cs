/*
 * Plays background music on two AudioSources that swap roles, and sound effects on a third.
 * channel1 names the source that plays or will play next and channel2 the other one; ChangeChannel
 * swaps them and flips usingCom to match. Starting music while playBGM is set does several things:
 * it swaps the channels, fades the old track out on channel2 with iTween, and starts the new clip
 * on channel1 once the fade time has passed. iTween reports fade progress by calling methods on
 * this object by name. At the end of a fade-out, StopBGMForFadeOut stops channel2 and restores its
 * volume. InitializeSoundManager has to run before anything else.
 */
using System;
using System.Collections;
using UnityEngine;

public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
    /// <summary>
    /// メインチャンネル
    /// </summary>
    private AudioSource audioSource;

    /// <summary>
    /// サブチャンネル
    /// </summary>
    private AudioSource subAudioSource;
    private AudioSource SEAudioSource;

    /// <summary>
    /// 使っているチャンネル
    /// </summary>
    private AudioSource channel1;
    /// <summary>
    /// 次に使うチャンネル
    /// </summary>
    private AudioSource channel2;

    public AudioClip[] MenuSE;
    public AudioClip[] BGM;
    public AudioClip[] SE;

    /// <summary>
    /// True while a track counts as playing. StartBGM uses it to choose between a direct start and
    /// a channel change, and StopBGM returns early when it is false.
    /// </summary>
    public bool playBGM;
    public enum eUsingCom
    {
        main,
        sub
    }

    /// <summary>
    /// 0 〜 1
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    public float gameVolume = 1f;

    /// <summary>
    /// main means channel1 is audioSource and sub means channel1 is subAudioSource; ChangeChannel
    /// keeps this and the two channel references in step.
    /// </summary>
    public eUsingCom usingCom;

    /// <summary>
    /// Every source and channel field stays null until this runs. It expects child objects named
    /// subAudio and SEAudio with AudioSource components, and it starts with the main source as
    /// channel1.
    /// </summary>
    public void InitializeSoundManager(int i = 0)
    {
        this.audioSource = GetComponent<AudioSource>();
        this.audioSource.volume = 1;
        this.subAudioSource = transform.Find("subAudio").GetComponent<AudioSource>();
        this.subAudioSource.volume = 1;
        this.SEAudioSource = transform.Find("SEAudio").GetComponent<AudioSource>();
        this.SEAudioSource.volume = 1;

        channel1 = audioSource;
        channel2 = subAudioSource;
        usingCom = eUsingCom.main;
    }

    public void ButtonSE(int NoOfSE)
    {
        SEAudioSource.PlayOneShot(MenuSE[NoOfSE]);
    }

    /// <summary>
    /// 効果音を鳴らします。
    /// </summary>
    /// <param name="NoOfSE">ファイル番号</param>
    public void Soundeffect(int NoOfSE)
    {
        SEAudioSource.PlayOneShot(SE[NoOfSE]);
    }

    /// <summary>
    /// Does nothing unless the caller passes it to StartCoroutine; the clip plays after waitTime
    /// seconds.
    /// </summary>
    public IEnumerator SoundeffectCoroutine(int NoOfSE, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        SEAudioSource.PlayOneShot(SE[NoOfSE]);
    }

    public void ChangeChannel()
    {
        if (usingCom == eUsingCom.main)
        {
            channel1 = subAudioSource;
            channel2 = audioSource;
            usingCom = eUsingCom.sub;
        }
        else
        {
            channel1 = audioSource;
            channel2 = subAudioSource;
            usingCom = eUsingCom.main;
        }

    }

    public void StartBGM(int NoOfBGM, float time = 0, bool withoutPlaying = false)
    {
        if (withoutPlaying == false)
        {
            // The track number is stored in the save data unless withoutPlaying is true; StopBGM
            // stores -1 there instead.
            DataManager.LoadData.LastMusic = NoOfBGM;
        }
        if (playBGM == false)
        {
            channel1.clip = BGM[NoOfBGM];
            channel1.time = time;
            channel1.Play();
            playBGM = true;
        }
        else
        {
            // After the swap, channel1 is the idle source that receives the new clip, while
            // channel2 still holds the old track for CrossBGM to fade out. The new clip starts
            // from the given time only after the fade has finished.
            ChangeChannel();
            channel1.clip = BGM[NoOfBGM];
            channel1.time = time;
            var fadeTime = 1;
            StartCoroutine(CrossBGM(fadeTime));
            playBGM = true;
        }

    }

    public void StopBGM(float fadeTime = 0, bool withoutPlaying = false)
    {
        if (withoutPlaying == false)
        {
            DataManager.LoadData.LastMusic = -1;
        }

        if (playBGM == false)
        {
            return;
        };
        // フェイドアウトとする
        if (fadeTime == 0)
        {
            channel1.Stop();
            playBGM = false;
        }
        else
        {
            // Swapping first puts the playing source in channel2, which is the one FadeOutBGM
            // ramps down and stops.
            ChangeChannel();
            FadeOutBGM(fadeTime);
            playBGM = false;
        }

    }

    public IEnumerator CrossBGM(float fadeTime)
    {
        FadeOutBGM(fadeTime);
        yield return new WaitForSeconds(fadeTime);
        channel1.Play();
    }

    public void FadeInBGM(float time)
    {
        // iTween calls the onupdate and oncomplete methods on this GameObject by name, so those
        // strings must match methods in this class.
        iTween.ValueTo(gameObject,
          iTween.Hash(
              "from", 0f,
              "to", gameVolume,
              "time", time,
              "easeType", "linear",
              "onupdate", "OnUpdateFadeInBGM"
          )
        );
    }

    private void OnUpdateFadeInBGM(float val)
    {
        channel1.volume = val;
    }

    public void FadeOutBGM(float time)
    {

        iTween.ValueTo(gameObject,
          iTween.Hash(
              "from", gameVolume,
              "to", 0f,
              "time", time,
              "easeType", "linear",
              "onupdate", "OnUpdateFadeOutBGM",
              "oncomplete", "StopBGMForFadeOut"
          )
        );
    }

    private void OnUpdateFadeOutBGM(float val)
    {
        channel2.volume = val;
    }

    private void StopBGMForFadeOut()
    {

        channel2.Stop();
        // Resets the volume after the fade reached 0, so the next track played on this source can
        // be heard.
        channel2.volume = gameVolume;
    }


    /// <summary>
    /// BGMの音量を設定します。
    /// </summary>
    /// <param name="vol"></param>
    public void SetVolume(float vol)
    {
        // Sets both sources directly; a running iTween fade keeps overwriting its channel's volume
        // until it ends.
        gameVolume = vol;
        audioSource.volume = gameVolume;
        subAudioSource.volume = gameVolume;
    }
    /// <summary>
    /// BGMの音量をフェードします。
    /// </summary>
    /// <param name="toVolume"></param>
    public void FadeVolume(float toVolume, float time, float fromVolume = -1)
    {
        // -1 means start from the current gameVolume. gameVolume takes the target at once:
        // FadeVolume(0.3f, 2) from 1 ramps channel1 from 1 to 0.3 over 2 seconds, while gameVolume
        // already reads 0.3.
        if (fromVolume == -1)
        {
            fromVolume = gameVolume;
        }
        gameVolume = toVolume;
        iTween.ValueTo(gameObject,
              iTween.Hash(
                  "from", fromVolume,
                  "to", toVolume,
                  "time", time,
                  "easeType", "linear",
                  "onupdate", "OnUpdateFadeInBGM"
              )
            );
    }

    private void OnUpdateFadeVolume(float val)
    {
        channel1.volume = val;
    }
}
