/*
 * Event data for model manager loading: the current state, a progress value and the last error
 * message, all settable with no range checks.
 */
using System;

public class GEModelManagerLoadingEventArgs :EventArgs
{
    public enum LoadingState
    {
        inProgress,
        complete,
        failed
    }

    public GEModelManagerLoadingEventArgs() {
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
