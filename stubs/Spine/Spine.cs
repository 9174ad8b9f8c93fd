// Stand-in for the Spine runtime: AnimationState keeps its tracks and queued entries and raises Start/Interrupt/End/Dispose/Complete as time passes (animations without skeleton data last 0 s), Skeleton keeps its attachments and colour; SkeletonAnimation updates them once a frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; set; }
    }

    public class Event
    {
        public float Time { get; set; }
    }

    public class TrackEntry
    {
        internal bool updated;
        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public bool IsComplete => TrackTime >= Animation.Duration;
    }

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> _current = new Dictionary<int, TrackEntry>();
        private readonly Dictionary<int, List<TrackEntry>> _queued = new Dictionary<int, List<TrackEntry>>();

        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex) => _current.TryGetValue(trackIndex, out var entry) ? entry : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            DisposeQueued(trackIndex);
            // Any animation name is accepted and gets a duration of 0, whereas the Spine runtime
            // throws when the skeleton data has no animation of that name.
            return SetCurrent(trackIndex, new TrackEntry { Animation = new Animation(animationName, 0), TrackIndex = trackIndex, Loop = loop });
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var queue = Queue(trackIndex);
            var last = queue.LastOrDefault() ?? GetCurrent(trackIndex);
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            if (delay <= 0) delay += Math.Max(last.Animation.Duration, queue.Count == 0 ? last.TrackTime : 0);
            var entry = new TrackEntry { Animation = new Animation(animationName, 0), TrackIndex = trackIndex, Loop = loop, Delay = delay };
            queue.Add(entry);
            return entry;
        }

        public void ClearTracks()
        {
            foreach (var trackIndex in _current.Keys.Concat(_queued.Keys).Distinct().ToArray()) ClearTrack(trackIndex);
        }

        public void ClearTrack(int trackIndex)
        {
            DisposeQueued(trackIndex);
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            _current.Remove(trackIndex);
            End?.Invoke(current);
            Dispose?.Invoke(current);
        }

        public void Update(float delta)
        {
            foreach (var pair in _current.ToArray())
            {
                var entry = pair.Value;
                var previous = entry.TrackTime;
                var first = !entry.updated;
                entry.updated = true;
                entry.TrackTime += delta;
                var duration = entry.Animation.Duration;
                var complete = entry.Loop
                    ? duration == 0 || Math.Floor(entry.TrackTime / duration) > Math.Floor(previous / duration)
                    : entry.TrackTime >= duration && (first || previous < duration);
                if (complete) Complete?.Invoke(entry);
                var queue = Queue(pair.Key);
                if (queue.Count > 0 && entry.TrackTime >= queue[0].Delay && GetCurrent(pair.Key) == entry)
                {
                    var next = queue[0];
                    queue.RemoveAt(0);
                    SetCurrent(pair.Key, next);
                }
            }
        }

        private TrackEntry SetCurrent(int trackIndex, TrackEntry entry)
        {
            // The replaced entry gets End and Dispose right away with no mixing, whereas the Spine
            // runtime keeps it mixing out and ends it when the mix is done.
            var from = GetCurrent(trackIndex);
            _current[trackIndex] = entry;
            if (from != null) Interrupt?.Invoke(from);
            Start?.Invoke(entry);
            if (from == null) return entry;
            End?.Invoke(from);
            Dispose?.Invoke(from);
            return entry;
        }

        private List<TrackEntry> Queue(int trackIndex) =>
            _queued.TryGetValue(trackIndex, out var queue) ? queue : _queued[trackIndex] = new List<TrackEntry>();

        private void DisposeQueued(int trackIndex)
        {
            var queue = Queue(trackIndex);
            var disposed = queue.ToArray();
            queue.Clear();
            foreach (var entry in disposed) Dispose?.Invoke(entry);
        }
    }

    public class Skeleton
    {
        public Dictionary<string, string> Attachments { get; } = new Dictionary<string, string>();
        public float A { get; set; } = 1;

        /// <summary>
        /// Any slot and attachment name is stored as given, whereas the Spine runtime throws when
        /// the slot or the attachment does not exist.
        /// </summary>
        public void SetAttachment(string slotName, string attachmentName) => Attachments[slotName] = attachmentName;
    }
}

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(SkeletonAnimation animated);

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour
    {
        [SerializeField] private string _animationName;
        public bool loop;
        public float timeScale = 1;
        [NonSerialized] private AnimationState _state;
        [NonSerialized] private Skeleton _skeleton;

        public event UpdateBonesDelegate UpdateComplete;

        public Skeleton skeleton => _skeleton ??= new Skeleton();

        public AnimationState AnimationState
        {
            get
            {
                if (_state != null) return _state;
                _state = new AnimationState();
                if (!string.IsNullOrEmpty(_animationName)) _state.SetAnimation(0, _animationName, loop);
                return _state;
            }
        }

        public string AnimationName
        {
            get => AnimationState.GetCurrent(0)?.Animation.Name ?? _animationName;
            set
            {
                _animationName = value;
                if (string.IsNullOrEmpty(value)) AnimationState.ClearTrack(0);
                else AnimationState.SetAnimation(0, value, loop);
            }
        }

        private void Awake() => _ = AnimationState;

        private void Update()
        {
            AnimationState.Update(Time.deltaTime * timeScale);
            UpdateComplete?.Invoke(this);
        }
    }
}
