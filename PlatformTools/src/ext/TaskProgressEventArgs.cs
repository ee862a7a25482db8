/*
 * Progress event data: a current value out of a maximum, with 0 ≤ current ≤ maximum enforced.
 */
using System;

namespace PlatformTools.ext
{
    public sealed class TaskProgressEventArgs : EventArgs
    {
        public readonly int Maximum;
        public readonly int Current;
        public TaskProgressEventArgs(int current, int maximum)
        {
            // For example, (5, 3) or (-1, 10) throws.
            if (current < 0 || maximum < 0 || maximum < current) throw new ArgumentException("invalid args");
            Current = current;
            Maximum = maximum;
        }
    }
}
