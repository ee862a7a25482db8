/*
 * Runs ITask objects on one background thread. AppendTask puts a task into the pending list. On
 * each pass the thread loop moves due tasks to the active list, sorts them by Priority and runs
 * the highest first. It reports each result through Executed, then either drops the task or
 * re-queues it after its repeat delay. Cancelling only sets a flag, which the loop acts on. When
 * the loop ends (Suspend, Active turning false, or an interrupt), every remaining task is freed as
 * cancelled and Suspended runs. The pendingTasks object is the lock for both lists. Subclasses
 * supply Active and call InternalStart once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PlatformTools.ext
{
    public abstract class TaskQueue
    {
        #region TaskItem

        /// <summary>
        /// Holds a task with its cancel flag and due time, and tells an ITaskQueueFeature task when
        /// it joins or leaves the queue.
        /// </summary>
        private sealed class TaskItem
        {
            public bool Canceled;
            public readonly ITask Task;
            public DateTime ExecuteTime;
            private readonly TaskQueue queue;

            public TaskItem(ITask task, TaskQueue queue)
            {
                if (task == null) throw new ArgumentNullException("task");
                if (queue == null) throw new ArgumentNullException("queue");

                Task = task;
                this.queue = queue;
                // A new item is due at once, so the next scan makes it active.
                ExecuteTime = DateTime.Now;

                var feature = Task as ITaskQueueFeature;
                if (feature != null) feature.QueueAdded(queue);
            }

            /// <summary>
            /// Cancelled items report TaskResult.Canceled before the removal notice; tasks that
            /// have run pass false because Executed was already called.
            /// </summary>
            public void Free(bool canceled = true)
            {
                if (canceled) Task.Executed(TaskResult.Canceled);

                var feature = Task as ITaskQueueFeature;
                if (feature != null) feature.QueueRemoved(queue);
            }
        }

        #endregion

        private readonly Thread thread;
        private readonly List<TaskItem> pendingTasks;
        private readonly List<TaskItem> activeTasks;
        private readonly AutoResetEvent wakeup;
        /// <summary>
        /// Never reset, so after a suspend the queue stays stopped; InternalStart also throws once
        /// the thread has left the Unstarted state.
        /// </summary>
        private bool suspending;

        /// <summary>
        /// Checked before every pass and before each task runs; if it is false at start, the thread
        /// frees everything and exits at once.
        /// </summary>
        protected abstract bool Active { get; }

        protected TaskQueue()
        {
            wakeup = new AutoResetEvent(false);
            pendingTasks = new List<TaskItem>();
            activeTasks = new List<TaskItem>();
            thread = new Thread(ThreadExecute);
        }

        protected void InternalStart()
        {
            if (thread.ThreadState != ThreadState.Unstarted) throw new InvalidOperationException("task thread already started");
            thread.Start();
        }

        private TaskItem FindTask(ITask task)
        {
            if (task == null) throw new ArgumentNullException("task");
            // Monitor locks are re-entrant, so AppendTask and CancelTask can call this while
            // already holding the lock.
            lock (pendingTasks)
            {
                return pendingTasks.FirstOrDefault(x => ReferenceEquals(x.Task, task)) ??
                    activeTasks.FirstOrDefault(x => ReferenceEquals(x.Task, task));
            }
        }

        public virtual void AppendTask(ITask task)
        {
            if (task == null) throw new ArgumentNullException("task");
            // Adding a task that is already queued, by reference, does nothing. The check and the
            // add share one lock, so two threads cannot both add it.
            lock (pendingTasks)
            {
                if (ContainsTask(task)) return;
                pendingTasks.Add(new TaskItem(task, this));
            }
            // Wakes the thread early if it is waiting, so the new task is seen without waiting for
            // the timeout.
            wakeup.Set();
        }

        public bool ContainsTask(ITask task)
        {
            return FindTask(task) != null;
        }

        /// <summary>
        /// Only flags the item. A pending item is freed on the next scan; a running task finishes
        /// and then gets TaskResult.Canceled. Returns false for unknown or already-flagged tasks.
        /// </summary>
        public virtual bool CancelTask(ITask task)
        {
            lock (pendingTasks)
            {
                TaskItem item = FindTask(task);
                if (item == null || item.Canceled) return false;
                item.Canceled = true;
            }
            return true;
        }

        public void CancelAllTasks()
        {
            lock (pendingTasks)
            {
                foreach (TaskItem pendingTask in pendingTasks) CancelTask(pendingTask.Task);
                foreach (TaskItem activeTask in activeTasks) CancelTask(activeTask.Task);
            }
        }

        public virtual void WakeupAllTasks()
        {
            lock (pendingTasks)
            {
                // MinValue makes every pending task, including repeating ones waiting out their
                // delay, due on the next scan.
                foreach (TaskItem pendingTask in pendingTasks)
                    pendingTask.ExecuteTime = DateTime.MinValue;
            }
            wakeup.Set();
        }

        /// <summary>
        /// The loop sees the flag after the task in progress finishes; with wait, the caller blocks
        /// until cleanup and Suspended have run.
        /// </summary>
        public virtual void Suspend(bool wait = false)
        {
            if (suspending) return;
            suspending = true;
            wakeup.Set();
            if (wait) thread.Join();
        }

        public int Count
        {
            get
            {
                lock (pendingTasks)
                {
                    return pendingTasks.Count + activeTasks.Count;
                }
            }
        }

        private bool Running
        {
            get { return !suspending && Active; }
        }

        private void ThreadExecute()
        {
            var removedItems = new List<TaskItem>();
            try
            {
                while (Running)
                {
                    removedItems.Clear();
                    // int.MaxValue ticks is about 214.7 seconds, so an idle thread still wakes at
                    // least that often to recheck Running.
                    var waitDelta = new TimeSpan(int.MaxValue);
                    lock (pendingTasks)
                    {
                        // Walks backwards so that RemoveAt does not shift items not yet visited.
                        for (int i = pendingTasks.Count - 1; i >= 0; --i)
                        {
                            TaskItem item = pendingTasks[i];
                            if (item.Canceled)
                            {
                                removedItems.Add(item);
                                pendingTasks.RemoveAt(i);
                                continue;
                            }
                            // A negative delta means the item is due; the smallest remaining delta
                            // becomes the wait time.
                            TimeSpan delta = item.ExecuteTime - DateTime.Now;
                            if (delta.TotalMilliseconds < 0)
                            {
                                activeTasks.Add(item);
                                pendingTasks.RemoveAt(i);
                            }
                            else if (waitDelta > delta) waitDelta = delta;
                        }
                    }

                    // Freed outside the lock so that task callbacks do not run while holding it.
                    foreach (TaskItem item in removedItems) item.Free();

                    if (activeTasks.Count <= 0)
                    {
                        wakeup.WaitOne(waitDelta);
                        continue;
                    }

                    lock (pendingTasks)
                    {
                        // The sort is ascending and the loop below walks from the end, so a higher
                        // Priority runs first.
                        activeTasks.Sort((a, b) => a.Task.Priority.CompareTo(b.Task.Priority));
                    }

                    // Running is rechecked between tasks; any left unrun on suspension are freed
                    // as cancelled in the finally block.
                    for (int i = activeTasks.Count - 1; (i >= 0) && Running; --i)
                    {
                        TaskItem item = activeTasks[i];

                        // Runs without the lock, so other threads can append or cancel tasks
                        // meanwhile.
                        bool result = item.Task.Execute();

                        // A cancel flagged during Execute overrides the task's own result.
                        item.Task.Executed(item.Canceled ? TaskResult.Canceled : (result ? TaskResult.Success : TaskResult.Fail));

                        var feature = item.Task as ITaskRepeatFeature;
                        // A task without ITaskRepeatFeature counts as -1, meaning run once. A
                        // value of 0 or more re-queues it that many milliseconds later; for
                        // example, 500 makes it due half a second from now.
                        int repeat = feature != null ? feature.IsRepeat() : -1;
                        if (item.Canceled || repeat < 0)
                        {
                            lock (pendingTasks)
                            {
                                activeTasks.RemoveAt(i);
                            }
                            // Passes false because Executed was already called above.
                            item.Free(false);
                        }
                        else
                        {
                            item.ExecuteTime = DateTime.Now + new TimeSpan(TimeSpan.TicksPerMillisecond * repeat);
                            lock (pendingTasks)
                            {
                                pendingTasks.Add(item);
                                activeTasks.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            finally
            {
                // Runs on every exit, including an interrupt during the wait; all leftover items
                // are freed as cancelled before the Suspended hook.
                removedItems.Clear();
                lock (pendingTasks)
                {
                    removedItems.AddRange(pendingTasks);
                    removedItems.AddRange(activeTasks);
                    activeTasks.Clear();
                    pendingTasks.Clear();
                }
                foreach (TaskItem item in removedItems) item.Free();
                Suspended();
            }
        }

        /// <summary>
        /// Called on the queue thread after all tasks have been freed.
        /// </summary>
        protected virtual void Suspended()
        {
        }
    }
}
