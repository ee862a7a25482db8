/*
 * Carries progress as Current out of Maximum; negative values, or a Current above Maximum, throw
 * ArgumentException.
 */
using System;

namespace PlatformTools
{
	public sealed class TaskProgressEventArgs : EventArgs
	{
		public readonly int Maximum;
		public readonly int Current;
		public TaskProgressEventArgs(int current, int maximum)
		{
			if (current < 0 || maximum < 0 || maximum < current)
			{
				throw new ArgumentException("invalid args");
			}

			Current = current;
			Maximum = maximum;
		}
	}
}
