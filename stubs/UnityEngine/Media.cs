// Stand-in for the Unity engine's audio, particle and animation modules (UnityEngine, UnityEngine.Audio).
// Nothing is heard or drawn: each part keeps its state and runs for its clip's length. Animator clips are
// given by the host (a scene): the parameter that starts each one, its length, and the animation events
// (messages) it sends to its GameObject when it ends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            if (clip == null)
                return;
            playing = true;
            paused = false;
            time = 0;
        }
        public void Stop() => playing = paused = false;
        public void Pause() => paused = playing;
        public void UnPause() => paused = false;

        internal override void OnHostEnable()
        {
            if (playOnAwake)
                Play();
        }
        internal override void OnHostDisable() => Stop();
        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (!isPlaying)
                return;
            time += unscaledDeltaTime * Math.Abs(pitch);
            if (time >= clip.length)
            {
                if (loop)
                    time = 0;
                else
                    playing = false;
            }
        }
    }

    public class ParticleSystem : Component
    {
        float left;
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake;
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true)
        {
            isPlaying = true;
            left = duration;
        }
        public void Stop(bool withChildren = true) => isPlaying = false;
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// restart calls Play, but fixedTimeStep is ignored and the system is left playing. Unity's
        /// Simulate pauses the system once it has fast-forwarded.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            if (restart)
                Play();
            Tick(t, t);
        }
        internal override void OnHostEnable()
        {
            if (playOnAwake)
                Play();
        }
        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            // A non-looping system stops as soon as duration has run out. In Unity, isPlaying
            // stays true until its last particles have died, which can be later.
            if (isPlaying && !loop && (left -= deltaTime) <= 0)
                isPlaying = false;
        }
    }

    /// <summary>An animation event: a message sent to the GameObject, with an optional int argument.</summary>
    public class AnimationEvent
    {
        public string functionName;
        public int intParameter;
        public bool hasInt;
    }

    public class AnimationClip : Object
    {
        public float length { get; }
        public List<AnimationEvent> events = new List<AnimationEvent>();
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public AnimationClip Event(string functionName) { events.Add(new AnimationEvent { functionName = functionName }); return this; }
        public AnimationClip Event(string functionName, int arg) { events.Add(new AnimationEvent { functionName = functionName, intParameter = arg, hasInt = true }); return this; }

        /// <summary>
        /// Every event goes out once the clip has ended, in list order. Unity sends each animation
        /// event at its own time within the clip.
        /// </summary>
        internal void SendEvents(GameObject go)
        {
            foreach (AnimationEvent e in events)
                go.SendMessage(e.functionName, e.hasInt ? (object)e.intParameter : null, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>Legacy animation: plays its clip for the clip's length, then sends the clip's events.</summary>
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        AnimationClip current;
        float left;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => current != null;
        public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;
        public AnimationClip GetClip(string name) => clips.TryGetValue(name, out AnimationClip c) ? c : null;
        public bool Play()
        {
            current = clip;
            left = clip?.length ?? 0;
            return clip != null;
        }
        internal override void OnHostEnable()
        {
            if (playAutomatically && clip != null)
                Play();
        }
        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (current != null && (left -= deltaTime) <= 0)
            {
                AnimationClip done = current;
                current = null;
                done.SendEvents(gameObject);
            }
        }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string stateName) => name == stateName;
    }

    public class Animator : Behaviour
    {
        /// <summary>A state the host gives. With a parameter it plays while its bool is true (whenTrue: false, once when the bool
        /// turns false); without one it is the default state, playing when no other does. A one-shot state sends its clip's events
        /// when it ends, then sets its bool back to false (resetParameter) or stays in its last frame. motion moves the object
        /// (local axes, units a second) while the state plays, times the float speedParameter if one is named.</summary>
        public class State
        {
            public AnimationClip clip;
            public string parameter;
            public bool whenTrue = true;
            public bool loop;
            public bool resetParameter;
            public Vector3 motion;
            public string speedParameter;
        }

        static readonly Dictionary<int, string> hashes = new Dictionary<int, string>();
        public List<State> states = new List<State>();
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        Dictionary<string, bool> previous = new Dictionary<string, bool>();
        State current;
        float played;
        bool finished;

        public AnimatorUpdateMode updateMode { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>What a scene holds: a state and the bool parameter that starts it (null: the default state).</summary>
        public Animator AddState(AnimationClip clip, string parameter, bool whenTrue = true, bool loop = false, bool? resetParameter = null,
                                 Vector3 motion = default, string speedParameter = null)
        {
            states.Add(new State { clip = clip, parameter = parameter, whenTrue = whenTrue, loop = loop || parameter == null,
                                   resetParameter = resetParameter ?? (!loop && whenTrue), motion = motion, speedParameter = speedParameter });
            return this;
        }

        public static int StringToHash(string name)
        {
            // This formula is not Unity's hash, so ids differ from Unity's. An id whose name was
            // not hashed here first is looked up by its number written as text.
            int hash = name.Aggregate(17, (h, c) => h * 31 + c);
            hashes[hash] = name;
            return hash;
        }
        static string NameOf(int hash) => hashes.TryGetValue(hash, out string n) ? n : hash.ToString();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetBool(int id, bool value) => SetBool(NameOf(id), value);
        public bool GetBool(string name) => name != null && parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(int id, float value) => SetFloat(NameOf(id), value);
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;

        /// <summary>
        /// layerIndex is ignored. When a looping state ends, Tick winds played back by one clip
        /// length, so normalizedTime does not keep counting up across loops as Unity's does.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            name = current?.clip.name,
            length = current?.clip.length ?? 0,
            normalizedTime = current == null || current.clip.length <= 0 ? 0 : played / current.clip.length
        };

        void Enter(State s)
        {
            current = s;
            played = 0;
            finished = false;
        }

        bool Holds(State s) => s.parameter == null || GetBool(s.parameter) == s.whenTrue;

        internal override void OnHostEnable()
        {
            Enter(null);
            previous = states.Where(s => s.parameter != null).Select(s => s.parameter).Distinct().ToDictionary(p => p, p => GetBool(p));
        }

        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            // A one-shot state plays to its end; a bool that turned meanwhile is seen when it has ended.
            bool busy = current != null && !current.loop && !finished;
            State next = busy ? null : states.FirstOrDefault(s => s != current && s.parameter != null
                && (s.whenTrue ? GetBool(s.parameter) : !GetBool(s.parameter) && previous.TryGetValue(s.parameter, out bool was) && was));
            if (!busy)
                foreach (State s in states.Where(s => s.parameter != null))
                    previous[s.parameter] = GetBool(s.parameter);
            if (next != null)
                Enter(next);
            else if (current != null && (current.loop || finished) && !Holds(current))
                Enter(null);
            if (current == null)
                Enter(states.FirstOrDefault(s => s.parameter == null));
            if (current == null)
                return;

            float dt = (updateMode == AnimatorUpdateMode.UnscaledTime ? unscaledDeltaTime : deltaTime) * speed;
            if (current.speedParameter != null)
                dt *= GetFloat(current.speedParameter);
            if (current.motion != Vector3.zero && !finished)
                transform.position += transform.rotation * (current.motion * dt);
            if (finished || (played += dt) < current.clip.length)
                return;
            State done = current;
            if (done.loop)
                played -= done.clip.length;
            else if (done.resetParameter)
            {
                parameters[done.parameter] = false;
                previous[done.parameter] = false;
                Enter(null);
            }
            else
                finished = true;
            done.clip.SendEvents(gameObject);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixerSnapshot current { get; internal set; }
        public AudioMixer(string name) { this.name = name; }
        /// <summary>
        /// Every name is stored and true is returned. Unity returns false when the mixer exposes no
        /// parameter by that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; }
        public AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        /// <summary>
        /// The switch happens at once and timeToReach is ignored. Unity blends towards the snapshot
        /// over that many seconds.
        /// </summary>
        public void TransitionTo(float timeToReach) => audioMixer.current = this;
    }
}
