/*
 * Tests TaskQueueWrapper and ext.TaskQueueWrapper. Queued tasks must run by priority once the
 * worker is free, and each task's result reaches its callback. Feature tasks must be told when
 * they join and leave a queue. Repeating tasks must rerun after their delay, and cancellation,
 * WakeupAllTasks and Suspend must behave as asserted. Every test suspends its queue at the end so
 * that no worker outlives it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace PlatformTools.Tests
{
    public class TaskQueueTests
    {
        /// <summary>
        /// Records each callback in order, under a lock, because the queue calls it from its own
        /// thread while the test reads the list.
        /// </summary>
        private sealed class FeatureTask : ITaskQueueFeature
        {
            public readonly List<string> Events = new List<string>();
            public int Priority { get { return 0; } }
            /// <summary>
            /// Returning false makes the queue report Fail to Executed.
            /// </summary>
            public bool Execute() { lock (Events) Events.Add("execute"); return false; }
            public void Executed(TaskResult result) { lock (Events) Events.Add(result.ToString()); }
            public void QueueAdded(TaskQueue queue) { lock (Events) Events.Add("added"); }
            public void QueueRemoved(TaskQueue queue) { lock (Events) Events.Add("removed"); }
        }

        [Fact]
        public void QueueRunsDueTasksByPriorityAndReportsTheirResults()
        {
            var order = new List<string>();
            var results = new List<TaskResult>();
            var gate = new ManualResetEvent(false);
            // 4 counts the gate task and the three prioritised tasks; the feature task is not
            // counted.
            var done = new CountdownEvent(4);
            var queue = new TaskQueueWrapper();
            try
            {
                // The first task blocks on gate, so the three prioritised tasks and the feature
                // task are all queued before any of them can run.
                queue.AppendTask(new TaskWrapper(() => gate.WaitOne(), r => done.Signal()));
                // Priority is set after construction; a higher number runs first.
                Action<string, int, bool> add = (name, priority, result) => queue.AppendTask(new TaskWrapper(() =>
                {
                    lock (order) order.Add(name);
                    return result;
                }, r => { lock (results) results.Add(r); done.Signal(); }) { Priority = priority });
                add("low", 1, true);
                // Its result false is reported as Fail; the true results are reported as Success.
                add("high", 5, false);
                add("middle", 3, true);
                var feature = new FeatureTask();
                queue.AppendTask(feature);
                // The same feature is appended twice, yet its events show one round only: added,
                // execute, Fail, removed.
                queue.AppendTask(feature);
                // Releasing the gate lets the worker pick the remaining tasks by priority: high
                // (5), middle (3), then low (1).
                gate.Set();

                Assert.True(done.Wait(5000));
                Assert.Equal(new[] { "high", "middle", "low" }, order);
                Assert.Equal(new[] { TaskResult.Fail, TaskResult.Success, TaskResult.Success }, results.ToArray());
                // Count reaches 0 only after the feature task has been removed.
                Assert.True(SpinWait.SpinUntil(() => queue.Count == 0, 5000));
                Assert.Equal(new[] { "added", "execute", "Fail", "removed" }, feature.Events);
            }
            finally
            {
                queue.Suspend(true);
            }
        }

        [Fact]
        public void RepeatingTasksRunAgainAfterTheirDelayUntilCancelled()
        {
            var runs = 0;
            var results = new List<TaskResult>();
            var suspended = false;
            // The callback passed to the constructor sets suspended when Suspend is called.
            var queue = new TaskQueueWrapper(q => suspended = true);
            // The third argument, 100, is the repeat delay in ms: the task runs again 100 ms after
            // each run until it is cancelled.
            var task = new TaskWrapper(() => { Interlocked.Increment(ref runs); return true; }, r => { lock (results) results.Add(r); }, 100);
            var started = DateTime.Now;
            queue.AppendTask(task);
            Assert.True(SpinWait.SpinUntil(() => runs >= 3, 5000));
            // Three runs have two 100 ms gaps between them, 200 ms in all; 190 leaves 10 ms for
            // clock granularity.
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(190));
            Assert.True(queue.ContainsTask(task));
            // The first cancel succeeds, and a second cancel of the same task returns false.
            Assert.True(queue.CancelTask(task));
            Assert.False(queue.CancelTask(task));
            // Removal happens on the queue's thread, so the test polls; the last result reported
            // is Canceled.
            Assert.True(SpinWait.SpinUntil(() => !queue.ContainsTask(task), 5000));
            Assert.Equal(TaskResult.Canceled, results[results.Count - 1]);

            // A long delay is skipped by WakeupAllTasks; Suspend cancels what is left.
            var slow = 0;
            // With a 60 s delay, only one run would happen within the test unless WakeupAllTasks
            // skips the wait.
            queue.AppendTask(new TaskWrapper(() => { Interlocked.Increment(ref slow); return true; }, null, 60000));
            Assert.True(SpinWait.SpinUntil(() => slow == 1, 5000));
            queue.WakeupAllTasks();
            Assert.True(SpinWait.SpinUntil(() => slow == 2, 5000));
            var last = new List<TaskResult>();
            // This task is still waiting when Suspend cancels it, so its callback receives
            // Canceled and Count drops to 0.
            queue.AppendTask(new TaskWrapper(() => true, r => last.Add(r), 60000));
            queue.Suspend(true);
            Assert.True(suspended);
            Assert.Equal(TaskResult.Canceled, last[last.Count - 1]);
            Assert.Equal(0, queue.Count);
        }

        [Fact]
        public void ExtQueueRunsTasksAndTellsQueueFeatures()
        {
            var results = new List<TaskResult>();
            var removed = new ManualResetEvent(false);
            var queue = new ext.TaskQueueWrapper();
            try
            {
                // The task returns false, so its callback receives Fail.
                queue.AppendTask(new ext.TaskWrapper(() => false, r => { lock (results) results.Add(r); }));
                // The feature signals removed when the queue takes it out, and it keeps the queue
                // it was added to.
                var feature = new ExtFeature(removed);
                queue.AppendTask(feature);
                Assert.True(removed.WaitOne(5000));
                Assert.Same(queue, feature.Added);
                Assert.True(SpinWait.SpinUntil(() => results.Count == 1, 5000));
                Assert.Equal(TaskResult.Fail, results[0]);

                var blocker = new ManualResetEvent(false);
                var cancelled = new ManualResetEvent(false);
                // The task blocks until blocker is set; Sleep(100) gives it time to start.
                queue.AppendTask(new ext.TaskWrapper(() => blocker.WaitOne(), r => { if (r == TaskResult.Canceled) cancelled.Set(); }));
                Thread.Sleep(100);
                // The cancel arrives while the task is running; after blocker is released its
                // callback is expected to receive Canceled, even though the task returns true.
                queue.CancelAllTasks();
                blocker.Set();
                Assert.True(cancelled.WaitOne(5000));
            }
            finally
            {
                queue.Suspend(true);
            }
        }

        /// <summary>
        /// Keeps the queue passed to QueueAdded and sets the event in QueueRemoved, so the test can
        /// wait for the removal.
        /// </summary>
        private sealed class ExtFeature : ext.ITaskQueueFeature
        {
            private readonly ManualResetEvent removed;
            public ext.TaskQueue Added;
            public ExtFeature(ManualResetEvent removed) { this.removed = removed; }
            public int Priority { get { return 0; } }
            public bool Execute() { return true; }
            public void Executed(TaskResult result) { }
            public void QueueAdded(ext.TaskQueue queue) { Added = queue; }
            public void QueueRemoved(ext.TaskQueue queue) { removed.Set(); }
        }
    }
}
