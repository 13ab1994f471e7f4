/*
 * Owns four AudioChannel objects and routes play requests to them by the public channel constants.
 * Background music goes only to channel 0 through PlayBg. Sound effects go to the UI, player and
 * enemy channels. The music and sound flags gate every play call, and switching one off stops its
 * channels. Awake builds the channel list, so it must run before any play call or setter; it also
 * adds an AudioListener to the same GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : SingletonBehaviour<AudioManager>
{
    private const int maxChannelCnt = 4;

    public const int bgChannel = 0;
    public const int uiChannel = 1;
    public const int playerChannel = 2;
    public const int enemyChannel = 3;

    /// <summary>
    /// Holds maxChannelCnt entries after Awake, indexed by the channel constants; entry 0 is the
    /// only one constructed with true.
    /// </summary>
    List<AudioChannel> channel;
    bool musicEnabled = true;
    bool soundEnabled = true;

    public bool MusicEnabled
    {
        get
        {
            return musicEnabled;
        }

        set
        {
            // Only a change to false stops the music; switching back on leaves the channel silent
            // until PlayBg is called again.
            if (value != musicEnabled)
            {
                if (!value)
                    channel[bgChannel].Stop();
            }

            musicEnabled = value;
        }
    }

    public bool SoundEnabled
    {
        get
        {
            return soundEnabled;
        }

        set
        {
            if (value != soundEnabled)
            {
                // Turning sound off stops every effect channel but leaves music playing.
                if (!value)
                {
                    channel[uiChannel].Stop();
                    channel[playerChannel].Stop();
                    channel[enemyChannel].Stop();
                }
            }

            soundEnabled = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        channel = new List<AudioChannel>(maxChannelCnt);

        channel.Add(new AudioChannel(this, true));

        for (int i = 1; i < maxChannelCnt; ++i)
            channel.Add(new AudioChannel(this, false));

        channel[playerChannel].priority = 0x20;
        channel[enemyChannel].priority = 0x20;
        channel[uiChannel].priority = 0x40;

        channel[bgChannel].priority = 0x80;

        gameObject.AddComponent<AudioListener>();
    }

	public void InitAudios(System.Action onFinished)
	{
		var table = ResTableContainer.GetTable("sound");
		var paths = table.GetCol("sound");
		ObjectCache.instance.CacheAssets(true, "music", null, onFinished, paths);
    }

    public void PlaySound(int channelId, string soundFullName)
    {
        if (!soundEnabled)
            return;

        // Effects are refused on channel 0 so they cannot replace the music; other ids are not
        // range-checked, and an id outside 0..3 throws from the list indexer.
        if (channelId == bgChannel)
        {
            Debug.Log("can't play sound in bgchannel");
            return;
        }

        // Effects always play at full volume; only PlayBg takes a volume.
        channel[channelId].PlaySound(soundFullName, 1f);
    }

    public void PlaySoundDelay(int channelId, string soundFullName, float delaySec)
    {
        if (!soundEnabled)
            return;

        if (channelId == bgChannel)
        {
            Debug.Log("can't play sound in bgchannel");
            return;
        }

        channel[channelId].PlaySoundDelay(soundFullName, delaySec, 1f);
    }

    public void PlayBg(string soundFullName, bool isLoop = true, float fadeSec = 2.0f, float volume = 1f)
    {
        if (!musicEnabled)
            return;

        channel[bgChannel].PlayMusic(soundFullName, isLoop, fadeSec, volume);
    }

    public void PlayUI(string soundFullName)
    {
        if (!soundEnabled)
            return;

        channel[uiChannel].PlaySound(soundFullName, 1f);
    }

    /// <summary>
    /// Stops every channel whatever the enabled flags say, and leaves both flags unchanged.
    /// </summary>
    public void HaltAll()
    {
        for (int i = 0; i < channel.Count; ++i)
            channel[i].Stop();
    }
}
