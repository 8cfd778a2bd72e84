// Stands in for the engine's Animator. It keeps bool, float, int and trigger parameters and a current
// state. The animation art is missing, so the scene gives placeholder clips (AddClip): a state, its
// length, the trigger or bool that enters it and the events it calls by name at their times, as the
// art's animation events would. A trigger's clip plays once (from any state); a bool's clip is entered
// from the default state and loops while the bool stays true; then the default state comes back.
// Transitions are immediate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => this.name == name;
    }

    public class Animator : Behaviour
    {
        class Clip
        {
            public string state, parameter;
            public float length;
            public (float time, string message)[] events;
        }

        public float speed = 1f;
        readonly List<Clip> clips = new List<Clip>();
        Clip initial = new Clip { state = "Idle", length = 1f, events = new (float, string)[0] };
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, bool> triggers = new Dictionary<string, bool>();
        [NonSerialized] Clip current;
        [NonSerialized] float time;
        [NonSerialized] bool oneShot;

        /// <summary>Gives the animator a placeholder clip; with no parameter it becomes the default state.</summary>
        public void AddClip(string state, float length, string parameter, params (float time, string message)[] events)
        {
            var clip = new Clip { state = state, length = length, parameter = parameter, events = events };
            if (parameter == null) initial = clip; else clips.Add(clip);
        }

        public void SetBool(string name, bool value) => values[name] = value ? 1 : 0;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v != 0;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v : 0f;
        public int GetInteger(string name) => (int)GetFloat(name);
        public void SetTrigger(string name) => triggers[name] = true;

        /// <summary>Back to the default state with the parameters cleared.</summary>
        public void Rebind() { values.Clear(); triggers.Clear(); current = null; time = 0; }
        // As in the engine, an animator switched off starts again from its default state.
        void OnDisable() => Rebind();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Clip c = current ?? initial;
            return new AnimatorStateInfo { name = c.state, length = c.length, normalizedTime = c.length > 0 ? time / c.length : 1 };
        }
        public bool IsInTransition(int layerIndex) => false;

        void Enter(Clip clip, bool once) { current = clip; oneShot = once; time = 0; Fire(-1f, 0f); }

        void Fire(float from, float to)
        {
            Clip c = current ?? initial;
            foreach (var e in c.events)
            {
                float k = c.length > 0 ? (float)Math.Floor((to - e.time) / c.length) : 0;
                if (k >= 0 && e.time + k * c.length > from && this && gameObject.activeInHierarchy)
                    gameObject.SendMessage(e.message, SendMessageOptions.DontRequireReceiver);
            }
        }

        void Update()
        {
            if (current != null && !oneShot && !GetBool(current.parameter)) { current = null; time = 0; }
            foreach (var clip in clips)
            {
                if (triggers.Remove(clip.parameter)) { Enter(clip, true); break; }
                if (current == null && GetBool(clip.parameter)) { Enter(clip, false); break; }
            }
            float from = time;
            time += Time.deltaTime * speed;
            Fire(from, time);
            if (current != null && oneShot && time >= current.length) { current = null; time = 0; }
        }
    }
}
