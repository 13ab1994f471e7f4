// Stand-in for the Unity engine's built-in render, audio, physics and animation components (UnityEngine is
// not available here). They keep the state the scripts set and read back; nothing is drawn or played.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;

        public bool enabled = true;
        public int lightmapIndex = -1;
        public Vector4 lightmapTilingOffset = new Vector4(1, 1, 0, 0);

        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    /// <summary>Plays from the moment it's enabled (play on awake) for duration seconds of game time, or until Stop.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        float startTime;

        public bool loop;
        public bool playOnAwake = true;
        public float duration = 1f;
        public float startSize = 1f;

        public bool isPlaying { get { return IsAlive(false); } }

        internal override void EngineEnable()
        {
            if (playOnAwake)
                Play();
        }

        internal override void EngineDisable() { playing = false; }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            bool alive = playing && (loop || Time.time - startTime < duration);
            if (withChildren)
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                    alive |= child != this && child.IsAlive(false);
            return alive;
        }
    }

    public class AudioClipPlay
    {
        public AudioClip clip;
        public float volume;
    }

    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public int priority = 128;
        /// <summary>The one-shot sounds played through this source, in order.</summary>
        public readonly List<AudioClipPlay> oneShots = new List<AudioClipPlay>();

        /// <summary>
        /// Stays true after Play until Stop, even once a non-looping clip has run its length. Unity
        /// turns isPlaying false when the clip ends.
        /// </summary>
        public bool isPlaying { get { return playing && clip != null; } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            AudioClipPlay play = new AudioClipPlay();
            play.clip = clip;
            play.volume = volumeScale;
            oneShots.Add(play);
        }
    }

    public class AudioListener : Behaviour { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public TransparencySortMode transparencySortMode;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public WrapMode wrapMode;
        public float length { get { return clip.length; } }
    }

    /// <summary>Keeps its clips and which one plays.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        string playing;

        public bool Play(string animation)
        {
            if (this[animation] == null)
                return false;
            playing = animation;
            return true;
        }

        /// <summary>
        /// True from Play until another clip plays, even after a clip with WrapMode.Once has
        /// finished, unlike Unity, which reports false once it stops.
        /// </summary>
        public bool IsPlaying(string name) { return playing == name; }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = new AnimationState();
            state.name = newName;
            state.clip = clip;
            states.Add(state);
        }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
    }
}
