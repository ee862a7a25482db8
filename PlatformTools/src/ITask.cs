/*
 * Declares the basic task contract: an Execute call returning a flag, a callback that takes a
 * TaskResult, and an integer priority.
 */
namespace PlatformTools
{
    public interface ITask
    {
        bool Execute();

        void Executed(TaskResult result);

        int Priority { get; }
    }
}
