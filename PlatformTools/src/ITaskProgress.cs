/*
 * Lets a task expose progress as current and maximum counts, and raise an event whose handler
 * receives the task itself and a TaskProgressEventArgs.
 */
namespace PlatformTools
{
    public interface ITaskProgress
    {
        int ProgressMaximum { get; }

        int ProgressCurrent { get; }

        event TaskProgressEventHandler ProgressNotify;
    }

    public delegate void TaskProgressEventHandler(ITaskProgress sender, TaskProgressEventArgs e);
}
