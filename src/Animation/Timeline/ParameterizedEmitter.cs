/*
 * Timeline signal emitter that carries one extra value of generic type.
 */
using UnityEngine.Timeline;

namespace Animation.Timeline
{
    public class ParameterizedEmitter<T> : SignalEmitter
    {
        public T parameter;
    }
}
