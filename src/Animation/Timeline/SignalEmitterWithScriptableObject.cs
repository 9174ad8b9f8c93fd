/*
 * The ScriptableObject form of ParameterizedEmitter, received by
 * SignalReceiverForScriptableObject.
 */
using UnityEngine;

namespace Animation.Timeline
{
    public class SignalEmitterWithScriptableObject : ParameterizedEmitter<ScriptableObject> { }
}
