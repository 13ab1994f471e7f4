/*
 * Plays sounds and music for an AudioManager through one AudioSource, or two when blending is
 * allowed. One-shot sounds go to the active source, optionally after a delay in a coroutine run on
 * the owner. Music fades into the idle source and then makes it the active one. The isHalt flag is
 * set by Stop and cleared by each play request; it cancels pending delayed sounds and a fade in
 * progress.
 */
using UnityEngine;
using System.Collections;

internal class AudioChannel
{
    AudioSource[] source;
    /// <summary>
    /// Index of the source now in use; it can only become 1 on blending channels.
    /// </summary>
    int activeId = 0;
    bool canBlend;
    AudioManager owner;
    /// <summary>
    /// True while a fade coroutine runs; later fades wait until it is finished.
    /// </summary>
    bool blending = false;
    bool isHalt = false;
    public AudioChannel(AudioManager owner, bool canBlend)
    {
        if (canBlend)
        {
            this.source = new AudioSource[2];
            this.source[0] = owner.gameObject.AddComponent<AudioSource>();
            this.source[1] = owner.gameObject.AddComponent<AudioSource>();
        }
        else
        {
            this.source = new AudioSource[1];
            this.source[0] = owner.gameObject.AddComponent<AudioSource>();
        }

        this.owner = owner;
        this.canBlend = canBlend;
    }
    
    public void PlaySound(string soundFullName, float volume = 1)
    {
        AudioClip clip = ObjectCache.instance.SharedObject(soundFullName) as AudioClip;
        if (clip == null)
        {
            Debug.LogError(string.Format("no sound with name {0}", soundFullName));
            return;
        }
        isHalt = false;
        source[activeId].PlayOneShot(clip, volume);
    }

    IEnumerator DoPlaySoundDelay(AudioClip clip, float delaySec, float volume)
    {
        if (delaySec > 0)
        {
            yield return new WaitForSeconds(delaySec);
        }
        // A Stop during the wait drops this sound, unless a later play request has reset isHalt in
        // the meantime.
        if (!isHalt)
        {
            source[activeId].PlayOneShot(clip, volume);
        }
    }

    public void PlaySoundDelay(string soundFullName,float delaySec ,float volume = 1)
    {
        AudioClip clip = ObjectCache.instance.SharedObject(soundFullName) as AudioClip;
        if (clip == null)
        {
            Debug.LogError(string.Format("no sound with name {0}", soundFullName));
            return;
        }
        isHalt = false;
        owner.StartCoroutine(DoPlaySoundDelay(clip, delaySec, volume));
    }

    IEnumerator DoPlayMusic(AudioClip clip, bool isLoop, float sec, float volume)
    {
        // Waits behind a running fade so two fades never drive the same sources.
        while (blending)
        {
            yield return null;
        }
        blending = true;
        var newId = (activeId == 0) ? 1 : 0;
        source[newId].clip = clip;
        source[newId].loop = isLoop;
        source[newId].Play();
        var start = Time.time;
        var now = start;
        var oldVolume = source[activeId].volume;
        while ((now - start) < sec && !isHalt)
        {
            // Example: with sec 2 and 0.5 s elapsed, rate is 0.25, so the new source plays at
            // 0.25*volume and the old one at 0.75 of its starting volume.
            var rate = Mathf.Clamp01((now - start) / sec);
            source[newId].volume = rate * volume;
            if (source[activeId].isPlaying)
            {
                source[activeId].volume = (1 - rate) * oldVolume;
            }
            yield return null;
            now = Time.time;
        }
        // A finished fade swaps the roles of the sources; a halted fade drops the new source and
        // keeps activeId.
        if (!isHalt)
        {
            source[activeId].Stop();
            source[activeId].clip = null;
            source[newId].volume = volume;
            activeId = newId;
        }
        else
        {
            source[newId].Stop();
            source[newId].clip = null;
        }
        blending = false;

    }

    public void PlayMusic(string soundFullName, bool isLoop, float fadeSec, float volume = 1)
    {
        // Returns early if the active clip's name matches the requested name, and always on
        // channels without blending, so music only plays on two-source channels.
        if((source[activeId].clip!=null && source[activeId].clip.name == soundFullName)||
            canBlend == false)
        {
            return;
        }
        AudioClip clip = ObjectCache.instance.SharedObject(soundFullName) as AudioClip;
        if (clip == null)
        {
            Debug.LogError(string.Format("no sound with name {0}", soundFullName));
            return;
        }
        isHalt = false;
        owner.StartCoroutine(DoPlayMusic(clip, isLoop, fadeSec, volume));
    }

    public void Stop()
    {
        isHalt = true;
        source[activeId].Stop();
        source[activeId].clip = null;
    }

    public int priority
    {
        get { return source[activeId].priority; }
        // Both sources get the same priority, so it stays the same when activeId swaps.
        set
        {
            if (canBlend)
            {
                source[0].priority = value;
                source[1].priority = value;
            }
            else
            {
                source[activeId].priority = value;
            }
        }
    }	
}
