/*
 * Engine lifecycle states; Running is first, so it is the default value.
 */
namespace Belvinix.Core.SkiLease.StateMachine
{
    public enum EngineState
    {
        Running,
        Stopped,
        Paused,
        Initialized
    }
}
