/*
 * The Vector2 form of ParameterizedEmitter; SignalReceiverForVector2 receives its notifications.
 */
using UnityEngine;

namespace Animation.Timeline
{
    public class SignalEmitterWithVector2 : ParameterizedEmitter<Vector2> { }
}
