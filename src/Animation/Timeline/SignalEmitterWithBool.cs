/*
 * The bool form of ParameterizedEmitter; SignalReceiverForBool receives its notifications.
 */
namespace Animation.Timeline
{
    public class SignalEmitterWithBool : ParameterizedEmitter<bool> { }
}
