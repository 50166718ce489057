// Stand-in for FMOD Studio's C# API (namespaces FMOD and FMOD.Studio): event instances keep their
// path, parameters, playback state and timeline position, and buses their volume, as plain state.
// No sound is made. An instance's timeline runs with unscaled game time while it plays. A released
// instance is destroyed once it stops; nothing is heard here, so a released event stops at once, while
// a released snapshot stays active until it is stopped, as in FMOD.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    /// <summary>
    /// FMOD also reports starting, sustaining and stopping states; an instance here is only ever
    /// playing or stopped.
    /// </summary>
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public enum STOP_MODE { ALLOWFADEOUT }

    public struct CPU_USAGE { }

    public struct System
    {
        /// <summary>
        /// This gives an empty usage with OK, where FMOD fills in the measured CPU loads.
        /// </summary>
        public RESULT getCPUUsage(out CPU_USAGE usage)
        {
            usage = new CPU_USAGE();
            return RESULT.OK;
        }
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
    }

    public struct EventDescription
    {
        internal string path;

        public RESULT getPath(out string path)
        {
            path = this.path;
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct ParameterInstance
    {
        internal EventInstance.State state;
        internal string name;

        public RESULT getDescription(out PARAMETER_DESCRIPTION description)
        {
            description = new PARAMETER_DESCRIPTION { name = name };
            return RESULT.OK;
        }

        public RESULT getValue(out float value)
        {
            value = 0;
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            state.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal class State
        {
            public string path;
            public bool playing, released, destroyed;
            public int position;        // timeline position in ms when playback (re)started
            public float startedAt;     // unscaled time of that moment
            public readonly List<string> parameterOrder = new List<string>();
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        State state;

        internal EventInstance(string path)
        {
            state = new State { path = path };
        }

        public bool isValid()
        {
            return state != null && !state.destroyed;
        }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state.position = CurrentPosition();
            state.startedAt = Time.unscaledTime;
            state.playing = true;
            if (state.released && !Lasts) Stop();
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored and playback ends at once, where ALLOWFADEOUT in FMOD lets the event
        /// fade out before it stops.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            Stop();
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state.released = true;
            if (!Lasts) Stop();
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            playbackState = isValid() && state.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { path = isValid() ? state.path : null };
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = isValid() ? CurrentPosition() : 0;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setTimelinePosition(int position)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state.position = position;
            state.startedAt = Time.unscaledTime;
            return RESULT.OK;
        }

        /// Parameters count in the order they were first set; one never set reads 0.
        public RESULT getParameterCount(out int count)
        {
            // In FMOD the count covers every parameter the event defines, set or not, while here
            // only parameters already set are counted.
            count = isValid() ? state.parameterOrder.Count : 0;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getParameterByIndex(int index, out ParameterInstance parameter)
        {
            parameter = new ParameterInstance();
            if (!isValid() || index < 0 || index >= state.parameterOrder.Count) return RESULT.ERR_INVALID_HANDLE;
            parameter = new ParameterInstance { state = state, name = state.parameterOrder[index] };
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value, out float finalvalue)
        {
            value = 0;
            if (isValid()) state.parameters.TryGetValue(name, out value);
            // finalvalue is just the set value here, where FMOD gives the value after automation
            // and modulation.
            finalvalue = value;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!state.parameters.ContainsKey(name)) state.parameterOrder.Add(name);
            state.parameters[name] = value;
            return RESULT.OK;
        }

        // A playing snapshot stays active after its release, until it is stopped.
        bool Lasts => state.playing && state.path.StartsWith("snapshot:");

        int CurrentPosition()
        {
            if (!state.playing) return state.position;
            return state.position + (int)((Time.unscaledTime - state.startedAt) * 1000f);
        }

        void Stop()
        {
            state.position = CurrentPosition();
            state.playing = false;
            if (state.released) state.destroyed = true;
        }
    }

    public struct Bus
    {
        internal class State { public float volume = 1f; }

        internal State state;

        public RESULT setVolume(float volume)
        {
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = state?.volume ?? 0f;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
