/*
 * Extends ITask with an IsRepeat query that returns an int, not a bool.
 */
namespace PlatformTools
{
    public interface ITaskRepeatFeature : ITask
    {
        int IsRepeat();
    }
}
