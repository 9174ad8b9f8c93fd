// Stand-in for the FMOD Studio API: event instances, descriptions and VCAs as handles onto kept state (playing, paused, volume); nothing is heard, a play ends at the next update and raises its callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE = 30
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        STARTED = 0x00000008,
        STOPPED = 0x00000020,
        ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    internal sealed class EventState
    {
        private static long _lastHandle;
        internal static readonly Dictionary<IntPtr, EventState> Live = new Dictionary<IntPtr, EventState>();
        internal readonly IntPtr handle = new IntPtr(++_lastHandle);
        internal string path;
        internal PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        internal bool paused;
        internal bool released;
        internal bool startPending;
        internal bool stopPending;
        internal EVENT_CALLBACK callback;
        internal EVENT_CALLBACK_TYPE mask;

        internal static void Update()
        {
            foreach (var e in Live.Values.ToArray())
            {
                if (e.startPending)
                {
                    e.startPending = false;
                    e.Raise(EVENT_CALLBACK_TYPE.STARTED);
                }
                if (e.state == PLAYBACK_STATE.PLAYING && !e.paused)
                {
                    e.state = PLAYBACK_STATE.STOPPED;
                    e.stopPending = true;
                }
                if (e.stopPending)
                {
                    e.stopPending = false;
                    e.Raise(EVENT_CALLBACK_TYPE.STOPPED);
                }
                if (e.released && e.state == PLAYBACK_STATE.STOPPED) Live.Remove(e.handle);
            }
        }

        private void Raise(EVENT_CALLBACK_TYPE type)
        {
            if (callback != null && (mask & type) != 0) callback(type, handle, IntPtr.Zero);
        }
    }

    public struct EventDescription
    {
        public IntPtr handle;
        internal string path;

        public bool isValid() => path != null;

        public RESULT getPath(out string path)
        {
            path = this.path;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr) => handle = ptr;

        private EventState State => EventState.Live.TryGetValue(handle, out var state) ? state : null;

        public bool isValid() => State != null;

        internal static EventInstance Create(string path)
        {
            var state = new EventState { path = path };
            EventState.Live[state.handle] = state;
            return new EventInstance(state.handle);
        }

        private RESULT With(Action<EventState> action)
        {
            var state = State;
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            action(state);
            return RESULT.OK;
        }

        public RESULT start() => With(s =>
        {
            s.state = PLAYBACK_STATE.PLAYING;
            s.startPending = true;
            FMODUnity.RuntimeManager.Ensure();
        });

        /// <summary>
        /// The mode is ignored, so IMMEDIATE and ALLOWFADEOUT both stop at once with no fade,
        /// whereas FMOD lets ALLOWFADEOUT play out the event's fade.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => With(s =>
        {
            if (s.state == PLAYBACK_STATE.STOPPED) return;
            s.state = PLAYBACK_STATE.STOPPED;
            s.stopPending = true;
            FMODUnity.RuntimeManager.Ensure();
        });

        public RESULT release() => With(s =>
        {
            s.released = true;
            FMODUnity.RuntimeManager.Ensure();
        });

        public RESULT setPaused(bool paused) => With(s => s.paused = paused);

        public RESULT getPaused(out bool paused)
        {
            paused = State?.paused ?? false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { handle = handle, path = State?.path };
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL) => With(s =>
        {
            s.callback = callback;
            s.mask = callbackmask;
        });
    }

    public struct VCA
    {
        internal static readonly Dictionary<string, float> Volumes = new Dictionary<string, float>();
        internal string path;

        public bool isValid() => path != null;

        public RESULT setVolume(float volume)
        {
            // A VCA with no path throws here on the null dictionary key, instead of returning
            // ERR_INVALID_HANDLE as FMOD does for an invalid handle.
            Volumes[path] = volume;
            return RESULT.OK;
        }
    }

    public struct System
    {
        public RESULT getEvent(string path, out EventDescription _event)
        {
            // Any path starting with event:/ counts as found whether or not a loaded bank holds
            // it, unlike FMOD, which looks the event up in its loaded banks.
            var valid = path != null && path.StartsWith("event:/");
            _event = new EventDescription { path = valid ? path : null };
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }
}
