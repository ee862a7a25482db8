namespace PlatformTools
{
    using System;
    /// <summary>
    /// Задача с делегатами для выполнения.
    /// </summary>
    public sealed class TaskWrapper : ITaskRepeatFeature, ITask
    {
        /// <summary>
        /// Выполнение задачи.
        /// </summary>
        private readonly Func<bool> execute;
        /// <summary>
        /// Задержка перед повторным выполнением.
        /// </summary>
        private readonly int repeatDelay;
        /// <summary>
        /// Обработка результата.
        /// </summary>
        private readonly Action<TaskResult> executed;

        /// <summary>
        /// Создает экземпляр с обязательными делегатами выполнения.
        /// </summary>
        /// <param name="execute">Выполнение задачи.</param>
        /// <param name="executed">Обработка результата.</param>
        /// <param name="repeatDelay">Задержка перед повторным выполнением (-1  без повтора).</param>
        public TaskWrapper(Func<bool> execute, Action<TaskResult> executed = null, int repeatDelay = -1)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute delegate required");
            }
            this.execute = execute;
            this.executed = executed;
            this.repeatDelay = repeatDelay;
            // Starts at the lowest int value; callers can change it through the setter.
            Priority = Int32.MinValue;
        }

        /// <summary>
        /// The interface members are implemented explicitly, so they are reachable only through
        /// ITask or ITaskRepeatFeature.
        /// </summary>
        bool ITask.Execute()
        {
            return execute();
        }

        int ITaskRepeatFeature.IsRepeat()
        {
            // Returns the delay unchanged; the default -1 means no repeat, as the constructor
            // parameter states.
            return repeatDelay;
        }

        void ITask.Executed(TaskResult result)
        {
            // The result handler is optional; without it the result is discarded.
            if (executed != null)
            {
                executed(result);
            }
        }

        /// <summary>
        /// Приоритет задачи.
        /// </summary>
        public int Priority { get; set; }
    }
}
