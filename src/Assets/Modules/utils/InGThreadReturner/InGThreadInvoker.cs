using System;
using System.Threading;

/// <summary>
/// Calls a delegate on the game thread: at once when already there, otherwise handed to
/// InGThreadReturner for its next frame without waiting for it.
/// </summary>
public static class InGThreadInvoker
{
    public static void RunInGThread(Delegate method, object[] args)
    {
        InGThreadReturner returner = InGThreadReturner.getInstance();
        if (Thread.CurrentThread == returner.GThread)
        {
            method.DynamicInvoke(args);
            return;
        }
        returner.addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(() => true, () => method.DynamicInvoke(args)));
    }
}
