/*
 * Same shape for user data manager loading: the state, progress and last error message, settable
 * without validation.
 */
using System;

public class GEUserDataManagerLoadingEventArgs : EventArgs
{
    public enum LoadingState
    {
        inProgress,
        complete,
        failed
    }

    public GEUserDataManagerLoadingEventArgs() {
    }

    public LoadingState state {
        get;
        set;
    }

    public float progress {
        get;
        set;
    }

    public string lastErrorMsg {
        get;
        set;
    }
}
