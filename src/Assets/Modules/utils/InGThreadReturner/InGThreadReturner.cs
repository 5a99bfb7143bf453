using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using UnityEngine;

/// <summary>
/// Brings work back to the game thread (GThread). Any thread may add a jumper; every frame the
/// game thread asks each jumper isDone(), runs inGThread() for those that are, and drops those
/// whose canBeRemoved() is true, calling onRemove() on them. The object is made on first use and
/// kept across scene loads.
/// </summary>
public class InGThreadReturner : MonoBehaviour
{
    /// <summary>
    /// A piece of work waiting for the game thread.
    /// </summary>
    public interface ThreadJumper
    {
        bool isDone();
        bool canBeRemoved();
        void inGThread();
        void onRemove();
    }

    /// <summary>
    /// Runs action once on the game thread as soon as isDone returns true.
    /// </summary>
    public class ThreadJumperWrapper : GEThreadReturnJumper
    {
        private readonly Func<bool> isDoneFunc;
        private readonly Action action;
        private bool done;

        private ThreadJumperWrapper(Func<bool> isDoneFunc, Action action)
        {
            this.isDoneFunc = isDoneFunc;
            this.action = action;
        }

        public static GEThreadReturnJumper GetJumper(Func<bool> isDone, Action inGThread)
        {
            return new ThreadJumperWrapper(isDone, inGThread);
        }

        public bool isDone()
        {
            return !done && isDoneFunc();
        }

        public bool canBeRemoved()
        {
            return done;
        }

        public void inGThread()
        {
            done = true;
            action();
        }

        public void onRemove()
        {
        }
    }

    /// <summary>
    /// Lets a System.Timers.Timer (or anything else that takes an ISynchronizeInvoke) raise its
    /// callbacks on the game thread. With waitForCall, BeginInvoke blocks the calling thread
    /// until the game thread has run the call.
    /// </summary>
    public class GThreadSynchronizeInvoke : ISynchronizeInvoke
    {
        private readonly InGThreadReturner returner;
        private readonly bool waitForCall;

        private GThreadSynchronizeInvoke(InGThreadReturner returner, bool waitForCall)
        {
            this.returner = returner;
            this.waitForCall = waitForCall;
        }

        public static GThreadSynchronizeInvoke GetJumper(InGThreadReturner returner, bool waitForCall)
        {
            return new GThreadSynchronizeInvoke(returner, waitForCall);
        }

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != returner.GThread; }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            DelegateCall call = new DelegateCall(method, args);
            returner.addJumper(call);
            if (waitForCall && InvokeRequired)
            {
                call.AsyncWaitHandle.WaitOne();
            }
            return call;
        }

        public object EndInvoke(IAsyncResult result)
        {
            DelegateCall call = (DelegateCall)result;
            call.AsyncWaitHandle.WaitOne();
            return call.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
            {
                return method.DynamicInvoke(args);
            }
            return EndInvoke(BeginInvoke(method, args));
        }
    }

    private class DelegateCall : GEThreadReturnJumper, IAsyncResult
    {
        private readonly Delegate method;
        private readonly object[] args;
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        private volatile bool completed;

        public DelegateCall(Delegate method, object[] args)
        {
            this.method = method;
            this.args = args;
        }

        public object Result { get; private set; }

        public bool isDone()
        {
            return !completed;
        }

        public bool canBeRemoved()
        {
            return completed;
        }

        public void inGThread()
        {
            try
            {
                Result = method.DynamicInvoke(args);
            }
            finally
            {
                completed = true;
                finished.Set();
            }
        }

        public void onRemove()
        {
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return finished; }
        }

        public object AsyncState
        {
            get { return null; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }
    }

    private static InGThreadReturner instance;

    private readonly object jumpersLock = new object();
    private readonly List<ThreadJumper> jumpers = new List<ThreadJumper>();

    public Thread GThread { get; private set; }

    public static InGThreadReturner getInstance()
    {
        if (instance == null)
        {
            GameObject holder = new GameObject("InGThreadReturner");
            DontDestroyOnLoad(holder);
            instance = holder.AddComponent<InGThreadReturner>();
        }
        return instance;
    }

    public void addJumper(ThreadJumper jumper)
    {
        lock (jumpersLock)
        {
            jumpers.Add(jumper);
        }
    }

    private void Awake()
    {
        GThread = Thread.CurrentThread;
    }

    /// <summary>
    /// Works on a copy, so jumpers may add jumpers; those run from the next frame. An exception
    /// from one jumper is logged and the others still run.
    /// </summary>
    private void Update()
    {
        ThreadJumper[] current;
        lock (jumpersLock)
        {
            if (jumpers.Count == 0)
            {
                return;
            }
            current = jumpers.ToArray();
        }

        for (int i = 0; i < current.Length; i++)
        {
            ThreadJumper jumper = current[i];
            try
            {
                if (jumper.isDone())
                {
                    jumper.inGThread();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (jumper.canBeRemoved())
            {
                lock (jumpersLock)
                {
                    jumpers.Remove(jumper);
                }
                jumper.onRemove();
            }
        }
    }
}

/// <summary>
/// A jumper made by InGThreadReturner for a plain delegate.
/// </summary>
public interface GEThreadReturnJumper : InGThreadReturner.ThreadJumper
{
}
