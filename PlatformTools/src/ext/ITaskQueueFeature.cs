/*
 * Extends ITask with two callbacks, each given the TaskQueue concerned.
 */
namespace PlatformTools.ext
{
    public interface ITaskQueueFeature : ITask
    {
        void QueueAdded(TaskQueue queue);

        void QueueRemoved(TaskQueue queue);
    }
}
