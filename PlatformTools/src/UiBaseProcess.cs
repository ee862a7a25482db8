using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TPLTask = System.Threading.Tasks.Task;
using TPLTaskStatus = System.Threading.Tasks.TaskStatus;

namespace PlatformTools
{
	public sealed class InterruptProcessException : ApplicationException
	{
		public InterruptProcessException(string message = null)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Runs Run on a below-normal background Thread or a TPL task, with a before step and an after
	/// step around it.
	/// </summary>
	public class UiBaseProcess
	{
		/// <summary>
		/// Poll interval in ms for Join while the message loop must keep pumping.
		/// </summary>
		private const int JOIN_STEP_TIME = 100;

		private Thread worker;
		private readonly TPLTask task;
		private readonly Action<bool> afterRunProc;
		private readonly Action executeProc;
		private readonly Action beforeRunProc;
		/// <summary>
		/// Set by Stop; a task that the pool had not begun yet then skips Run.
		/// </summary>
		private bool stopRequested;

		protected UiBaseProcess(string name, bool useTasks)
		{
			if (useTasks)
			{
				task = new TPLTask(ThreadWrapper);
			}
			else
			{
				worker = new Thread(ThreadWrapper);
				worker.Name = name;
				worker.IsBackground = true;
				worker.Priority = ThreadPriority.BelowNormal;
			}
		}

		protected UiBaseProcess(string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc)
			: this(name, useTasks)
		{
			if (executeProc == null)
				throw new ArgumentNullException("executeProc not assigned");

			this.executeProc = executeProc;
			this.afterRunProc = afterRunProc;
			this.beforeRunProc = beforeRunProc;
		}

		/// <summary>
		/// This overload starts the work immediately.
		/// </summary>
		protected UiBaseProcess(Action executeProc, Action beforeRunProc, Action<bool> afterRunProc, string threadName, bool useTasks)
			: this(threadName, useTasks, executeProc, beforeRunProc, afterRunProc)
		{
			Start();
		}

		public bool IsAlive
		{
			// With TPL the task tells: alive from Start, even before the pool picks it up, until
			// it ends; the pool thread lives on.
			get { return task != null ? task.Status != TPLTaskStatus.Created && !task.IsCompleted : worker.IsAlive; }
		}

		public string ErrorMessage
		{
			get;
			private set;
		}

		#region Overrided

		protected virtual void Run()
		{
			if (executeProc != null)
				executeProc();
			else
				throw new NotImplementedException();
		}

		protected virtual bool BeforeStopRequest()
		{
			return true;
		}

		#endregion

		#region Overrided with Wrapper

		protected virtual void BeforeRun()
		{
		}

		/// <param name="complete">True - От начала и до конца выполнилось</param>
		protected virtual void AfterRun(bool complete)
		{
		}

		protected virtual void DoBeforeRun()
		{
			if (beforeRunProc != null)
				beforeRunProc();
			else
				BeforeRun();
		}

		protected virtual void DoAfterRun(bool complete)
		{
			if (afterRunProc != null)
				afterRunProc(complete);
			else
				AfterRun(complete);
		}

		#endregion

		#region Logic

		private void ThreadWrapper()
		{
			var useTask = task != null;
			// Captures the pool thread so Stop and AbortSelf can target it.
			if (useTask)
				lock (this)
					worker = Thread.CurrentThread;

			// This runs outside the try, so if it throws, the after step is skipped.
			DoBeforeRun();

			var interrupted = true;

			try
			{
				// A Stop that came before the pool began the task leaves Run undone.
				if (!stopRequested)
				{
					Run();
					interrupted = false;
				}
			}
			// catch when aborted via Stop
			catch (ThreadAbortException)
			{
				interrupted = true;
			}
			// catch fail when last command is partialy completed
			catch (InterruptProcessException e)
			{
				ErrorMessage = e.Message;
				interrupted = true;
			}
			finally
			{
				// complete is true only when Run returned; an exception other than an abort or
				// InterruptProcessException propagates after the after step.
				DoAfterRun(!interrupted);
			}
		}

		protected void Start(bool underThisThread = false)
		{
			// Runs synchronously on the caller's thread, bypassing the IsAlive check.
			if (underThisThread)
			{
				ThreadWrapper();
				return;
			}

			if (IsAlive)
				return;

			if (task != null)
			{
				task.Start();
				return;
			}
			worker.Start();
		}

		protected void AbortSelf(string message = null)
		{
			// Only the process's own thread may interrupt itself. The exception unwinds Run and is
			// caught in ThreadWrapper.
			if (worker == null || worker.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
				throw new InvalidOperationException("outside call");

			throw new InterruptProcessException(message);
		}

		public void Stop(bool wait = false)
		{
			if (!IsAlive || !BeforeStopRequest())
				return;

			Thread target;
			lock (this)
			{
				stopRequested = true;
				target = worker;
			}
			// The pool has not begun the task: there is no thread to abort, and Run is skipped.
			if (target == null)
			{
				if (wait)
					Join();
				return;
			}

			// The after step may Invoke onto the UI thread, so the UI thread must not block here.
			// The abort is issued from another task instead.
			if (Application.MessageLoop)
			{
				var stopper = new UiPureProcess(() => worker.Abort(), threadName: "BkgThreadAbort", useTasks: true);
				// Join pumps messages, so an after step marshalled onto this thread can end.
				if (wait)
				{
					stopper.Join();
					Join();
				}
			}
			else
			{
				worker.Abort();
				if (wait)
					Join();
			}
		}

		public void Join()
		{
			if (!IsAlive)
				return;

			if (Application.MessageLoop)
			{
				// DoEvents keeps messages pumping so a worker blocked in Control.Invoke can
				// finish.
				while (task != null ? !task.Wait(JOIN_STEP_TIME) : !worker.Join(JOIN_STEP_TIME))
					Application.DoEvents();
			}
			else
			{
				if(task != null)
					task.Wait();
				else
					worker.Join();
			}
		}
		#endregion
	}
}
