/*
 * Receives ScriptableObject emitters and passes their parameter to the matching events.
 */
using UnityEngine;

namespace Animation.Timeline
{
    public class SignalReceiverForScriptableObject : ParameterizedReceiver<ScriptableObject> { }
}
