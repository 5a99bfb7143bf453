/*
 * Event data for a user data manager runtime error, carrying only its severity, warning or fatal.
 */
using System;

public class GEUserDataManagerRuntimeErrorEventArgs : EventArgs
{
    public enum ErrorLevel
    {
        warning,
        fatalError
    }

    public ErrorLevel level;

    public GEUserDataManagerRuntimeErrorEventArgs(ErrorLevel level):base(){
        this.level = level;
    }
}
