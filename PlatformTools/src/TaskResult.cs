/*
 * Lists the three outcomes a task can report.
 */
namespace PlatformTools
{
    /// <summary>
    /// Fail is first, so it is the default TaskResult value.
    /// </summary>
    public enum TaskResult { Fail, Success, Canceled }
}
