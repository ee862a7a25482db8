/*
 * A concrete queue that starts its thread in the constructor. Active comes from the optional
 * getter, and a null getter means the queue is always active. The optional notifier is called on
 * the queue thread when the loop ends.
 */
using System;

namespace PlatformTools.ext
{
    public sealed class TaskQueueWrapper : TaskQueue
    {
        private readonly Func<TaskQueue, bool> activeGetter;
        private readonly Action<TaskQueue> suspendNotify;

        public TaskQueueWrapper(Action<TaskQueue> suspendNotify = null, Func<TaskQueue, bool> activeGetter = null)
        {
            this.activeGetter = activeGetter;
            this.suspendNotify = suspendNotify;
            InternalStart();
        }

        protected override bool Active
        {
            get { return activeGetter == null || activeGetter(this); }
        }

        protected override void Suspended()
        {
            if (suspendNotify != null) suspendNotify(this);
            base.Suspended();
        }
    }
}
