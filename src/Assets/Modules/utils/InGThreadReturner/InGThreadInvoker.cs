using System;
using System.Threading;

/// <summary>
/// Calls a delegate on the game thread: at once when already there, otherwise handed to
/// InGThreadReturner for its next frame, and the calling thread waits for it (a grid search on a
/// worker thread reads the sector state this call fills).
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
        InGThreadReturner.GThreadSynchronizeInvoke.GetJumper(returner, true).Invoke(method, args);
    }
}
