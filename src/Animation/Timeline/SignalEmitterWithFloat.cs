/*
 * The float form of ParameterizedEmitter; SignalReceiverForFloat receives its notifications.
 */
namespace Animation.Timeline
{
    public class SignalEmitterWithFloat : ParameterizedEmitter<float> { }
}
