/*
 * Turns delegates into a task: execute's return value becomes the success or failure result,
 * executed receives every result, and repeatDelay is returned as the repeat interval (negative
 * means run once). Priority starts at int.MinValue, so these tasks run last within a batch unless
 * it is changed.
 */
using System;

namespace PlatformTools.ext
{
    public sealed class TaskWrapper : ITaskRepeatFeature, ITask
    {
        private readonly Func<bool> execute;
        private readonly int repeatDelay;
        private readonly Action<TaskResult> executed;

        public TaskWrapper(Func<bool> execute, Action<TaskResult> executed = null, int repeatDelay = -1)
        {
            if (execute == null) throw new ArgumentNullException("execute delegate required");
            this.execute = execute;
            this.executed = executed;
            this.repeatDelay = repeatDelay;
            Priority = int.MinValue;
        }

        bool ITask.Execute()
        {
            return execute();
        }

        int ITaskRepeatFeature.IsRepeat()
        {
            return repeatDelay;
        }

        public int Priority { get; set; }

        void ITask.Executed(TaskResult result)
        {
            if (executed != null) executed(result);
        }
    }
}
