/*
 * Timer contract that BeginCount starts with a duration and EndCount stops. TimeOutEvent listeners
 * receive an ITimer argument.
 */
using System;

namespace Assets.modules.utils.timer
{
    public interface ITimer
    {
        event Action<ITimer> TimeOutEvent;

        bool PauseOnAppPause { get; }
        float StartTime { get; }
        float TimeToStop { get; }
        bool IsActive { get; }
        float Duration { get; }

        void BeginCount(float duration);

        void EndCount();
    }
}
