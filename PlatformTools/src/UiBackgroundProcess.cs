/*
 * Two process types built on UiBaseProcess that differ in where the before and after steps run.
 * UiPureProcess runs them on the worker itself. UiBackgroundProcess marshals them through
 * Control.Invoke onto the thread owning invokeContext and blocks the worker until each one
 * finishes. The sealed overrides keep subclasses from changing where these steps run.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools
{
	public class UiPureProcess : UiBaseProcess
	{
		#region Constructor

		protected UiPureProcess(string name, bool useTasks)
			: base(name, useTasks)
		{
		}

		protected UiPureProcess(string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc)
			: base(name, useTasks, executeProc, beforeRunProc, afterRunProc)
		{
		}

		#endregion

		public UiPureProcess(Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null,
			string threadName = null, bool useTasks = false)
			: base(executeProc, beforeRunProc, afterRunProc, threadName, useTasks)
		{
		}

		// final

		protected sealed override void DoBeforeRun()
		{
			base.DoBeforeRun();
		}

		protected sealed override void DoAfterRun(bool complete)
		{
			base.DoAfterRun(complete);
		}
	}

	public class UiBackgroundProcess : UiBaseProcess
	{
		protected Control invokeContext;

		#region Constructor

		protected UiBackgroundProcess(Control invokeContext, string name, bool useTasks)
			: base(name, useTasks)
		{
			CheckContext(invokeContext);
		}

		public UiBackgroundProcess(Control invokeContext,
			Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null,
			string threadName = null, bool useTasks = false)
			: base(threadName, useTasks, executeProc, beforeRunProc, afterRunProc)
		{
			CheckContext(invokeContext);
			// Start comes after CheckContext because the before step, invoked from the new worker,
			// needs invokeContext.
			Start();
		}

		#endregion

		// final

		protected sealed override void DoBeforeRun()
		{
			Invoke(() => base.DoBeforeRun());
		}

		protected sealed override void DoAfterRun(bool complete)
		{
			Invoke(() => base.DoAfterRun(complete));
		}

		private void CheckContext(Control invokeContext)
		{
			if (invokeContext == null)
				throw new ArgumentNullException("invokeContext not assigned");

			this.invokeContext = invokeContext;
		}

		public void Invoke(Action fn)
		{
			// Control.Invoke needs a window handle, so the worker polls every 100 ms for as long
			// as none has been created.
			while (!invokeContext.IsHandleCreated)
				Thread.Sleep(100);

			invokeContext.Invoke(fn);
		}

		public static UiBaseProcess DelayExecute(Control invokeContext, Action executeProc, int delay = 10)
		{
			var threadName = string.Format("DelayExecute {0}ms", delay);
			// The worker only sleeps delay ms; executeProc is the after step and ignores complete,
			// so it runs even when the process is stopped, on the UI thread when a context is
			// given.
			return invokeContext == null
               ? (UiBaseProcess)new UiPureProcess(() => Thread.Sleep(delay), afterRunProc: c => executeProc(), threadName: threadName, useTasks: true)
               : new UiBackgroundProcess(invokeContext, () => Thread.Sleep(delay), afterRunProc: c => executeProc(), threadName: threadName, useTasks: true);
		}
	}
}
