using System;

/// <summary>
/// An exception that carries the stack trace it is given, for logging an exception that was
/// never thrown (and so has none) together with where it was reported.
/// </summary>
public class WriteableStackTraceException : Exception
{
    private readonly string stackTrace;

    public WriteableStackTraceException(string message, Exception innerException, string stackTrace)
        : base(message, innerException)
    {
        this.stackTrace = stackTrace;
    }

    public override string StackTrace
    {
        get { return stackTrace; }
    }
}
