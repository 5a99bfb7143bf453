using Assets.Modules.utils;

/// <summary>
/// Handle of a running custom tween: it can be paused, cancelled and given a completion callback.
/// </summary>
public abstract class CustomTweenDescr
{
    public abstract bool IsPaused { get; set; }

    public abstract void SetOnComplete(System.Action callback);

    public abstract void SetOnComplete(System.Action<object> callback, object callbackParam);

    public abstract void Cancel(bool callOnComplete);

    /// <summary>
    /// Holds the tween for the given number of frames, then lets it run again.
    /// </summary>
    public void PauseForFewFrames(int frames)
    {
        IsPaused = true;
        CoroutineRunner.Instance.WaitFewFramesAndDo(() => IsPaused = false, frames);
    }
}
