// Stand-in for the Unity engine's Animator: plays named states of a given length and fires their animation events (not the engine; plain, the art is missing, a clip is only its length and events).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        // A clip as the host gives it; shared by Instantiate's copies.
        sealed class State
        {
            public float length;
            public bool loop;
            public KeyValuePair<float, string>[] events;
        }

        Dictionary<string, State> m_States = new Dictionary<string, State>();
        string m_Current;
        float m_Time;       // seconds into the current state
        bool m_Finished;    // a non-looping state reached its end

        public float speed { get; set; } = 1f;

        // Host side: a state of `length` seconds whose events are (time, method) pairs sent to the
        // Animator's GameObject when the play time passes them.
        public void AddState(string name, float length, bool loop, params KeyValuePair<float, string>[] events) {
            State s = new State();
            s.length = length;
            s.loop = loop;
            s.events = events ?? new KeyValuePair<float, string>[0];
            m_States[name] = s;
            if (m_Current == null) Begin(name, 0f);
        }

        // Starts the state, unless it is already the current one.
        public void Play(string stateName) {
            if (stateName != m_Current) Begin(stateName, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime) {
            State s;
            float length = m_States.TryGetValue(stateName, out s) ? s.length : 0f;
            Begin(stateName, normalizedTime * length);
        }

        void Begin(string name, float time) {
            m_Current = name;
            m_Time = time;
            m_Finished = false;
        }

        // Each frame: moves the play time by deltaTime x speed, firing the events passed over.
        internal void Advance(float deltaTime) {
            State s;
            if (m_Current == null || m_Finished || !m_States.TryGetValue(m_Current, out s)) return;
            float from = m_Time, to = m_Time + deltaTime * speed;
            if (to <= from) return;
            string playing = m_Current;
            if (!s.loop || s.length <= 0f) {
                bool end = to >= s.length;
                if (end) { to = s.length; m_Finished = true; }
                m_Time = to;
                Fire(s, from, to, end);
                return;
            }
            while (to >= s.length && m_Current == playing && !destroyed) {
                Fire(s, from, s.length, true);
                from = 0f;
                to -= s.length;
            }
            if (m_Current != playing) return;
            m_Time = to;
            Fire(s, from, to, false);
        }

        // Events in [from, to), or [from, to] at the end of a state's length.
        void Fire(State s, float from, float to, bool inclusive) {
            string playing = m_Current;
            foreach (KeyValuePair<float, string> e in s.events) {
                if (e.Key < from || e.Key > to || (e.Key == to && !inclusive)) continue;
                if (destroyed || m_Current != playing) return;
                gameObject.SendMessage(e.Value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
