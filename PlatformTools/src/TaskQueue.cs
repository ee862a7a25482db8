/*
 * Runs queued ITask objects on one background thread, highest Priority first, once each item's
 * ExecuteTime has passed. Callers on any thread append, cancel or wake items. The worker moves due
 * items from pending to active and runs them without holding the lock, then drops each one or, if
 * it asks to repeat, puts it back as pending. Both lists share the lock on pendingTasks. When the
 * loop ends, every item still held is reported canceled and Suspended is called; the thread cannot
 * be started again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PlatformTools
{
	public abstract class TaskQueue
	{
		private readonly Thread thread;

		private readonly List<TaskItem> pendingTasks;
		private readonly List<TaskItem> activeTasks;

		private readonly AutoResetEvent wakeup;
		private bool suspending;

		protected abstract bool Active { get; }

		protected TaskQueue()
		{
			wakeup = new AutoResetEvent(false);

			pendingTasks = new List<TaskItem>();
			activeTasks = new List<TaskItem>();

			thread = new Thread(ThreadExecute);
		}

		protected void InternalStart()
		{
			if (thread.ThreadState != ThreadState.Unstarted)
				throw new InvalidOperationException("task thread already started");

			thread.Start();
		}

		private TaskItem FindTask(ITask task)
		{
			if (task == null)
				throw new ArgumentNullException("task");

			lock (pendingTasks)
				return pendingTasks.FirstOrDefault(x => x.Task == task)
					?? activeTasks.FirstOrDefault(x => x.Task == task);
		}

		public virtual void AppendTask(ITask task)
		{
			if (task == null)
				throw new ArgumentNullException("task");

			// A task already pending or active is not queued a second time; the check and the add
			// share one lock, so two threads cannot both add it.
			lock (pendingTasks)
			{
				if (ContainsTask(task))
					return;
				pendingTasks.Add(new TaskItem(task, this));
			}

			wakeup.Set();
		}

		public bool ContainsTask(ITask task)
		{
			return FindTask(task) != null;
		}

		public virtual bool CancelTask(ITask task)
		{
			lock (pendingTasks)
			{
				var operation = FindTask(task);
				if (operation != null && !operation.Canceled)
				{
					operation.Canceled = true;

					return true;
				}
			}

			return false;
		}

		public void CancelAllTasks()
		{
			lock (pendingTasks)
			{
				foreach (var x in pendingTasks)
					CancelTask(x.Task);

				foreach (var x in activeTasks)
					CancelTask(x.Task);
			}
		}

		public virtual void WakeupAllTasks()
		{
			// MinValue makes every pending item due at the next scan, even one waiting out a
			// repeat delay.
			lock (pendingTasks)
				foreach (var x in pendingTasks)
					x.ExecuteTime = DateTime.MinValue;

			wakeup.Set();
		}

		public virtual void Suspend(bool wait = false)
		{
			if (suspending)
				return;

			// The worker checks this flag before each scan and before each task, so a running task
			// still finishes; with wait, the caller then blocks until cleanup and Suspended are
			// done.
			suspending = true;
			wakeup.Set();

			if (wait)
				thread.Join();
		}

		public int Count
		{
			get
			{
				lock (pendingTasks)
					return pendingTasks.Count + activeTasks.Count;
			}
		}

		private bool Running
		{
			get
			{
				return !suspending && Active;
			}
		}

		private sealed class TaskItem
		{
			public bool Canceled;
			public readonly ITask Task;
			public DateTime ExecuteTime;

			private readonly TaskQueue queue;

			public TaskItem(ITask task, TaskQueue queue)
			{
				if (task == null)
					throw new ArgumentNullException("task");

				if (queue == null)
					throw new ArgumentNullException("queue");

				Task = task;
				this.queue = queue;
				ExecuteTime = DateTime.Now;

				var queueFeature = Task as ITaskQueueFeature;
				if(queueFeature != null)
					queueFeature.QueueAdded(queue);
			}

			/// <summary>
			/// canceled is false when Executed has already reported a result, which leaves only
			/// QueueRemoved to call.
			/// </summary>
			public void Free(bool canceled = true)
			{
				if(canceled)
					Task.Executed(TaskResult.Canceled);

				var queueFeature = Task as ITaskQueueFeature;
				if (queueFeature != null)
					queueFeature.QueueRemoved(queue);
			}
		}

		private void ThreadExecute()
		{
			List<TaskItem> tasksToFree = new List<TaskItem>();

			try
			{
				while (Running)
				{
					tasksToFree.Clear();

					// int.MaxValue ticks is about 215 seconds, so even with nothing pending the
					// worker wakes that often to recheck Running.
					var waitTime = new TimeSpan(int.MaxValue);
					lock (pendingTasks)
					{
						for (var i = pendingTasks.Count - 1; i >= 0; i--)
						{
							var operation = pendingTasks[i];
							if (operation.Canceled)
							{
								tasksToFree.Add(operation);
								pendingTasks.RemoveAt(i);
							}
							else
							{
								var execTime = operation.ExecuteTime - DateTime.Now;
								// An item is due only once its time is strictly past; otherwise
								// the nearest future time becomes the wait, e.g. items due in 2 s
								// and 5 s give a 2 s wait.
								if (execTime.TotalMilliseconds < 0)
								{
									activeTasks.Add(operation);
									pendingTasks.RemoveAt(i);
								}
								else if (waitTime > execTime)
									waitTime = execTime;
							}
						}
					}

					foreach (var x in tasksToFree)
						x.Free();

					if (activeTasks.Count <= 0)
					{
						wakeup.WaitOne(waitTime);
					}
					else
					{
						lock (pendingTasks)
							activeTasks.Sort((a, b) => a.Task.Priority.CompareTo(b.Task.Priority));

						for (var i = activeTasks.Count - 1; i >= 0 && Running; i--)
						{
							var x = activeTasks[i];

							// No lock is held here, so other threads can append or cancel
							// meanwhile; a cancel during the run reports Canceled and stops any
							// repeat.
							var taskResult = x.Task.Execute();
							x.Task.Executed(x.Canceled ? TaskResult.Canceled : taskResult ? TaskResult.Success : TaskResult.Fail);

							var repeatFeature = x.Task as ITaskRepeatFeature;
							// A negative value or no repeat feature ends the task; 0 or more is a
							// delay in milliseconds, e.g. 500 makes it due again half a second
							// after this run.
							var repeat = repeatFeature != null ? repeatFeature.IsRepeat() : -1;
							if (x.Canceled || repeat < 0)
							{
								lock (pendingTasks)
									activeTasks.RemoveAt(i);

								x.Free(false);
							}
							else
							{
								x.ExecuteTime = DateTime.Now + new TimeSpan(0, 0, 0, 0, repeat);
								lock (pendingTasks)
								{
									pendingTasks.Add(x);
									activeTasks.RemoveAt(i);
								}
							}
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			finally
			{
				// Reached on suspend, on Active turning false, on an interrupt, or on a task's
				// exception, which still leaves the thread after this; each remaining item gets
				// Executed(Canceled).
				tasksToFree.Clear();

				lock (pendingTasks)
				{
					tasksToFree.AddRange(pendingTasks);
					tasksToFree.AddRange(activeTasks);

					activeTasks.Clear();
					pendingTasks.Clear();
				}

				foreach (var x in tasksToFree)
					x.Free();

				Suspended();
			}
		}

		protected virtual void Suspended()
		{
		}
	}

	public sealed class TaskQueueWrapper : TaskQueue
	{
		private readonly Func<TaskQueue, bool> activeGetter;
		private readonly Action<TaskQueue> suspendNotify;

		public TaskQueueWrapper(Action<TaskQueue> suspendNotify = null, Func<TaskQueue, bool> activeGetter = null)
		{
			this.activeGetter = activeGetter;
			this.suspendNotify = suspendNotify;

			// Fields are set first because the new thread reads Active at once, which calls
			// activeGetter; without a getter the queue stays active until Suspend.
			InternalStart();
		}

		protected override bool Active
		{
			get { return activeGetter == null || activeGetter(this); }
		}

		protected override void Suspended()
		{
			if (suspendNotify != null)
				suspendNotify(this);

			base.Suspended();
		}
	}
}
