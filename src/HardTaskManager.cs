/*
 * Runs a function on a thread-pool task and passes its result to a callback. runHardTask takes a
 * pooled HardTask, sets its function, callback and argument, then calls run. run starts the task
 * and adds the HardTask as a jumper to InGThreadReturner. Of the ThreadJumper members, inGThread
 * sets returned and passes the result to the callback, and canBeRemoved reports that flag.
 * onRemove clears every reference and releases the object to the pool. A null action calls the
 * callback with null and starts no task.
 */
using System;

public class HardTaskManager
{
    private class HardTask : InGThreadReturner.ThreadJumper
    {
        private Func<object, object> action;
        private Action<object> cb;
        private object hardTaskArg;
        private IAsyncResult asyncResult = null;
        private bool returned;
        /// <summary>
        /// Static, so one pool serves every HardTask, and new objects come from CreateHardTask.
        /// </summary>
        static SimplePool pool = new SimplePool(CreateHardTask);
        private static HardTask CreateHardTask() { return new HardTask(); }
        public HardTask()
        {
        }

        public static HardTask GetJumper(Func<object, object> action, Action<object> cb, object hardTaskArg)
        {
            var hardTaskJumper = pool.GetObject() as HardTask;
            hardTaskJumper.Init(action, cb, hardTaskArg);
            return hardTaskJumper;
        }

        public void Init(Func<object, object> action, Action<object> cb, object hardTaskArg)
        {
            this.action = action;
            this.cb = cb;
            this.hardTaskArg = hardTaskArg;
            // A pooled object may hold true from its last use, so returned must be reset here.
            this.returned = false;
        }
        public void run()
        {
            if (this.action == null)
            {
                if (this.cb != null)
                {
                    this.cb(null);
                }
                return;
            }
            try
            {
                // Task.Run returns a Task<object>, stored as IAsyncResult. inGThread casts it back
                // to read the result.
                asyncResult = System.Threading.Tasks.Task.Run(() => action(hardTaskArg));
            }
            catch (Exception)
            {
                // If BeginInvoke throws, the action runs synchronously on the calling thread and
                // cb gets its result at once; the task is never registered with InGThreadReturner.
                object result = this.action(this.hardTaskArg);
                // Keeps the callback, because onRemove sets cb to null before it is called.
                Action<object> callback = this.cb;
                this.onRemove();
                if (callback != null)
                {
                    callback(result);
                }
                return;
            }
            InGThreadReturner.getInstance().addJumper(this);
        } 
        public bool isDone()
        {
            // Null before run starts a task and after onRemove, so the task counts as not done.
            if (asyncResult == null)
            {
                return false;
            }
            return asyncResult.IsCompleted;
        }

        /// <summary>
        /// Only once cb has had the result: the task may finish between the returner's isDone and
        /// this call, and a task removed then would never hand its result on.
        /// </summary>
        public bool canBeRemoved()
        {
            return this.returned;
        }

        public void inGThread()
        {
            this.returned = true;
            if (this.cb != null)
            {
                // GetResult blocks until the task ends and rethrows any exception from the action
                // without wrapping it.
                this.cb(((System.Threading.Tasks.Task<object>)asyncResult).GetAwaiter().GetResult());
            }
        }
        public void onRemove()
        {
            // References are cleared before release, so a pooled object holds no closures or
            // arguments.
            this.action = null;
            this.cb = null;
            this.hardTaskArg = null;
            asyncResult = null;
            pool.ReleaseObject(this);
        }
    }
    public HardTaskManager()
    {
    }
    public static void runHardTask(Func<object, object> action, Action<object> cb, object hardTaskArg = null)
    {
        HardTask hardTask = HardTask.GetJumper(action, cb, hardTaskArg);
        hardTask.run();
    }

}
