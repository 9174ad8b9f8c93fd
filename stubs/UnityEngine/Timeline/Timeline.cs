// Stand-in for UnityEngine.Timeline: timeline and track assets holding markers, signal emitters and assets, and SignalReceiver, which invokes the reaction kept for the signal it is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class Marker : ScriptableObject
    {
        public double time;
    }

    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : Marker, INotification
    {
        public SignalAsset asset;
    }

    public class TrackAsset : PlayableAsset
    {
        public List<Marker> markers = new List<Marker>();
    }

    public class TimelineAsset : PlayableAsset
    {
        public double fixedDuration;
        public List<TrackAsset> tracks = new List<TrackAsset>();
        public List<Marker> markers = new List<Marker>();

        public override double duration =>
            markers.Concat(tracks.Where(t => t != null).SelectMany(t => t.markers)).Where(m => m != null)
                .Select(m => m.time).DefaultIfEmpty(0).Append(fixedDuration).Max();

        public override IEnumerable<PlayableBinding> outputs => tracks.Select(t => new PlayableBinding { sourceObject = t });
    }

    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        [SerializeField] private List<SignalAsset> m_Signals = new List<SignalAsset>();
        [SerializeField] private List<UnityEvent> m_Events = new List<UnityEvent>();

        /// <summary>
        /// This adds the pair even when the asset is null or already present, and GetReaction then
        /// returns the first match; Unity's SignalReceiver throws in both cases.
        /// </summary>
        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            m_Signals.Add(asset);
            m_Events.Add(reaction);
        }

        public UnityEvent GetReaction(SignalAsset key)
        {
            var index = m_Signals.IndexOf(key);
            return index < 0 ? null : m_Events[index];
        }

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (notification is SignalEmitter emitter && emitter.asset != null) GetReaction(emitter.asset)?.Invoke();
        }
    }
}
