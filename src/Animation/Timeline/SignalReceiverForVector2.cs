/*
 * Receives Vector2 emitters and passes their parameter to the matching events.
 */
using UnityEngine;

namespace Animation.Timeline
{
    public class SignalReceiverForVector2 : ParameterizedReceiver<Vector2> { }
}
