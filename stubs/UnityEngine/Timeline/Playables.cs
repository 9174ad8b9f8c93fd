// Stand-in for UnityEngine.Playables: PlayableDirector plays its asset over frames of Time, sends the markers it passes to the notification receivers, and ends after the asset's duration (Hold, Loop or None) raising stopped; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    public struct Playable
    {
    }

    public interface INotification
    {
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public struct PlayableBinding
    {
        public Object sourceObject;
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>
        /// Zero by default, so a director on an asset that does not override it reaches its end on
        /// its first advancing update; Unity's PlayableAsset defaults to an infinite duration.
        /// </summary>
        public virtual double duration => 0;
        public virtual IEnumerable<PlayableBinding> outputs => Enumerable.Empty<PlayableBinding>();
    }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public bool playOnAwake = true;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;
        [SerializeField] private List<Object> m_BindingKeys = new List<Object>();
        [SerializeField] private List<Object> m_BindingValues = new List<Object>();
        [NonSerialized] private bool _active;
        [NonSerialized] private bool _playing;
        [NonSerialized] private double _time;
        [NonSerialized] private double _from;
        [NonSerialized] private int _playFrame;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public double duration => playableAsset == null ? 0 : playableAsset.duration;
        public PlayState state => _active && _playing ? PlayState.Playing : PlayState.Paused;

        public double time
        {
            get => _time;
            set => _time = _from = value;
        }

        public void Play()
        {
            if (_active && _playing) return;
            if (!_active) _from = _time;
            _active = _playing = true;
            _playFrame = Time.frameCount;
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (!_active || !_playing) return;
            _playing = false;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (_active) _playing = true;
        }

        public void Stop()
        {
            if (!_active) return;
            _active = _playing = false;
            _time = _from = 0;
            stopped?.Invoke(this);
        }

        /// <summary>
        /// Does nothing, whereas Unity's Evaluate evaluates the graph at the current time.
        /// </summary>
        public void Evaluate() { }

        public void SetGenericBinding(Object key, Object value)
        {
            var index = m_BindingKeys.IndexOf(key);
            if (index < 0)
            {
                m_BindingKeys.Add(key);
                m_BindingValues.Add(value);
            }
            else m_BindingValues[index] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            var index = m_BindingKeys.IndexOf(key);
            return index < 0 ? null : m_BindingValues[index];
        }

        private void OnEnable()
        {
            if (playOnAwake && !_active) Play();
        }

        private void Update()
        {
            if (!_active || !_playing || Time.frameCount == _playFrame) return;
            var end = duration;
            var next = _time + Time.deltaTime;
            if (next < end)
            {
                Notify(_from, next, false);
                _time = _from = next;
                return;
            }
            Notify(_from, end, true);
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop when end > 0:
                    _time = (next - end) % end;
                    _from = 0;
                    break;
                case DirectorWrapMode.Hold:
                    _time = end;
                    _from = double.PositiveInfinity;
                    break;
                default:
                    Stop();
                    break;
            }
        }

        private void Notify(double from, double to, bool inclusive)
        {
            if (!(playableAsset is TimelineAsset timeline)) return;
            var sent = timeline.markers.Select(m => (marker: m, target: gameObject))
                .Concat(timeline.tracks.Where(t => t != null).SelectMany(t => t.markers.Select(m => (marker: m, target: Target(t)))))
                .Where(p => p.marker != null && p.target != null && p.marker.time >= from && (p.marker.time < to || (inclusive && p.marker.time <= to)))
                .OrderBy(p => p.marker.time).ToArray();
            foreach (var (marker, target) in sent)
            {
                if (!(marker is INotification notification)) continue;
                foreach (var receiver in target.GetComponents<INotificationReceiver>()) receiver.OnNotify(new Playable(), notification, null);
            }
        }

        private GameObject Target(TrackAsset track) =>
            GetGenericBinding(track) switch
            {
                GameObject go => go,
                Component component => component.gameObject,
                _ => null
            };
    }
}
