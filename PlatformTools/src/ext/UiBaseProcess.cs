/*
 * Runs one action once, on a dedicated background thread or on a pool task, wrapped in before and
 * after hooks, and lets callers stop it or wait for it. ThreadWrapper is the body in both modes:
 * in task mode it first records the current pool thread, then names the thread, runs DoBeforeRun,
 * Run and finally DoAfterRun with whether Run returned. Hooks come from delegates given at
 * construction or, when a delegate is null, from the virtual BeforeRun and AfterRun. The worker
 * field is shared between the starter and the running thread and is locked where ThreadWrapper
 * sets it and Stop reads it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public class UiBaseProcess
    {
        /// <summary>
        /// Milliseconds between message-pumping passes while Join waits on a UI thread.
        /// </summary>
        private const int JOIN_STEP_TIME = 100;
        //===============
        private readonly string threadName;
        /// <summary>
        /// In thread mode created by the constructor; in task mode null until ThreadWrapper sets it
        /// to the pool thread.
        /// </summary>
        private Thread worker;
        /// <summary>
        /// Null in thread mode; whether it is set selects task mode throughout the class.
        /// </summary>
        private readonly Task task;
        /// <summary>
        /// Each delegate, when set, replaces the matching virtual hook or Run.
        /// </summary>
        private readonly Action<bool> afterRunProc;
        private readonly Action executeProc;
        private readonly Action beforeRunProc;
        /// <summary>
        /// Set by Stop; a task that the pool had not begun yet then skips Run.
        /// </summary>
        private bool stopRequested;

        //===============
        protected UiBaseProcess(string name, bool useTasks)
        {
            // A blank or whitespace name leaves threadName null, so a thread-mode worker is not
            // named and no debug lines print.
            if (!string.IsNullOrWhiteSpace(name)) threadName = name.Trim();

            if (useTasks)
            {
                task = new Task(ThreadWrapper);
                // Task mode always has a name, so its start and end lines are always printed.
                if (threadName == null) threadName = "Unknown";
            }
            else
            {
                worker = new Thread(ThreadWrapper);
                worker.IsBackground = true;//чтоб без проблем прерывался
                worker.Priority = ThreadPriority.BelowNormal;
            }
        }

        /// <summary>
        /// The two-argument constructor leaves executeProc null, so a subclass using it must
        /// override Run.
        /// </summary>
        protected UiBaseProcess(string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc) : this(name, useTasks)
        {
            if (executeProc == null) throw new ArgumentNullException("executeProc not assigned");
            this.executeProc = executeProc;
            this.afterRunProc = afterRunProc;
            this.beforeRunProc = beforeRunProc;
        }

        /// <summary>
        /// Starts at once; the public constructors of the subclasses chain here.
        /// </summary>
        protected UiBaseProcess(Action executeProc, Action beforeRunProc, Action<bool> afterRunProc, string threadName, bool useTasks) : this(threadName, useTasks, executeProc, beforeRunProc, afterRunProc)
        {
            Start();
        }

        //===============
        // In task mode alive from Start, even before the pool picks the task up, until it ends.
        public bool IsAlive { get { return task != null ? task.Status != TaskStatus.Created && !task.IsCompleted : worker.IsAlive; } }

        /// <summary>
        /// Set only when an InterruptProcessException, as thrown by AbortSelf, ends Run.
        /// </summary>
        public String ErrorMessage { get; private set; }

        protected virtual void Run()
        {
            if (executeProc != null) executeProc();
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Returning false makes Stop do nothing.
        /// </summary>
        protected virtual bool BeforeStopRequest() { return true; }

        protected virtual void BeforeRun() { }

        protected virtual void AfterRun(bool complete) { }

        protected virtual void DoBeforeRun()
        {
            if (beforeRunProc != null)
                beforeRunProc();
            else
                BeforeRun();
        }

        protected virtual void DoAfterRun(bool complete)
        {
            if (afterRunProc != null)
                afterRunProc(complete);
            else
                AfterRun(complete);
        }

        //===============
        private void ThreadWrapper()
        {
            bool taskMode = task != null;
            // Paired with the lock in Stop, which therefore sees either null or this thread.
            if (taskMode) lock (this) worker = Thread.CurrentThread;

            if (threadName != null)
            {
                // A thread's name can be set only once, so an existing name on a pool thread is
                // kept.
                if (worker.Name == null) worker.Name = threadName.Trim();
                if (taskMode) System.Diagnostics.Debug.Print("Задача '{0}' ({1}) запущена!", threadName, task.Id);
            }

            // Outside the try: if the before hook throws, neither Run nor the after hook runs.
            DoBeforeRun();

            // Starts true so that every path that leaves Run early reports the run as incomplete.
            bool interrupted = true;
            try
            {
                // A Stop that came before the pool began the task leaves Run undone.
                if (!stopRequested)
                {
                    Run();
                    interrupted = false;
                }
            }
            catch (ThreadAbortException) { interrupted = true; }
            catch (InterruptProcessException innerEx)
            {
                ErrorMessage = innerEx.Message;
                interrupted = true;
            }
            finally
            {
                try
                {
                    // The after hook runs even on abort; complete is true only when Run
                    // returned. Any exception other than ThreadAbortException or
                    // InterruptProcessException propagates after it.
                    DoAfterRun(!interrupted);
                }
                finally
                {
                    if (threadName != null && taskMode) System.Diagnostics.Debug.Print("Задача '{0}' ({1}) завершилась {2}!", threadName, task.Id, interrupted ? "с прерыванием" : "успешно");
                }
            }
        }

        //===============
        protected void Start(bool underThisThread = false)
        {
            // Runs synchronously on the caller's thread, without the IsAlive check.
            if (underThisThread)
            {
                ThreadWrapper();
            }
            else
            {
                // A process that is already running is not started twice.
                if (IsAlive) return;
                if (task != null) task.Start();
                else worker.Start();
            }
        }

        protected void AbortSelf(string message = null)
        {
            // Only the process's own thread may call; ThreadWrapper catches the exception, stores
            // its message and passes false to the after hook.
            if (worker == null || worker.ManagedThreadId != Thread.CurrentThread.ManagedThreadId) throw new InvalidOperationException("outside call");
            throw new InterruptProcessException(message);
        }

        public void Stop(bool wait = false)
        {
            if (!IsAlive || !BeforeStopRequest()) return;

            Thread target;
            lock (this)
            {
                stopRequested = true;
                target = worker;
            }
            // The pool has not begun the task: there is no thread to abort, and Run is skipped.
            if (target == null)
            {
                if (wait) Join();
                return;
            }

            if (Application.MessageLoop)
            {
                // The Abort call is made from a separate task, not from the UI thread itself.
                var stopper = new UiPureProcess(() => worker.Abort(), null, null, "BkgThreadAbort", true);
                // Waits for the Abort call, then for this process's thread to end; Join pumps
                // messages, so an after hook marshalled onto this thread can run.
                if (wait)
                {
                    stopper.Join();
                    Join();
                }
            }
            else
            {
                worker.Abort();
                if (wait) Join();
            }
        }

        public void Join()
        {
            if (!IsAlive) return;

            // Pumping messages every 100 ms keeps the UI responsive and lets a UiBackgroundProcess
            // hook blocked in Control.Invoke finish; a plain wait here on the UI thread would
            // leave both threads waiting on each other.
            if (Application.MessageLoop)
            {
                if (task != null)
                {
                    while (!task.Wait(JOIN_STEP_TIME)) Application.DoEvents();
                }
                else
                {
                    while (!worker.Join(JOIN_STEP_TIME)) Application.DoEvents();
                }
            }
            else
            {
                if (task != null) task.Wait();
                else worker.Join();
            }
        }
    }
}
