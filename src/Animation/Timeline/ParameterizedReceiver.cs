/*
 * A Timeline notification receiver for ParameterizedEmitter<T> emitters. Every pair whose
 * SignalAsset equals the emitter's asset has its UnityEvent invoked with the emitter's parameter.
 * Other notification types are ignored, and several pairs for the same asset all fire, in array
 * order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Animation.Timeline
{
    public class ParameterizedReceiver<T> : MonoBehaviour, INotificationReceiver
    {
        [System.Serializable]
        public class SignalAssetEventPair
        {
            [System.Serializable]
            public class ParameterizedEvent : UnityEvent<T> {}
            public SignalAsset signalAsset;
            public ParameterizedEvent events;
        }

        public SignalAssetEventPair[] signalAssetEventPairs;

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if(notification is not ParameterizedEmitter<T> notificationSignalEmitter) return;
            foreach (var pair in signalAssetEventPairs.Where(pair => pair.signalAsset == notificationSignalEmitter.asset))
            {
                pair.events.Invoke(notificationSignalEmitter.parameter);
            }
        }
    }
}
