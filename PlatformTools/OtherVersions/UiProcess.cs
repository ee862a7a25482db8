/*
 * Runs a delegate on a dedicated background thread or on a pool Task, with optional before and
 * after hooks around it; UiBackgroundProcess runs those hooks on a control's UI thread.
 * ThreadWrapper is the common body: it records the running thread, calls the before hook, calls
 * Run unless a stop was already requested, then calls the after hook with a completion flag. Stop
 * sets that flag and aborts the running thread. Join waits, pumping messages when a message loop
 * is active. The public constructors start the work at once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PlatformTools
{
	public class UiPureProcess
	{
		/// <summary>
		/// Milliseconds per wait slice when Join must keep the message loop pumping.
		/// </summary>
		private const int JOIN_STEP_TIME = 100;

		private readonly string threadName;
		private Thread worker;
		/// <summary>
		/// Exactly one of task and worker is created at construction; in task mode worker is set
		/// only once the task starts running.
		/// </summary>
		private readonly Task task;

		private Action<bool> afterRunProc;
		private Action executeProc;
		private Action beforeRunProc;
		// Set by Stop; a task that the pool had not begun yet then skips Run.
		private bool stopRequested;

		/// <summary>
		/// Task mode creates an unstarted Task and defaults the name to "Unknown"; thread mode
		/// makes a below-normal background thread and leaves an absent name null.
		/// </summary>
		protected UiPureProcess( string name, bool useTasks )
		{
			if( !String.IsNullOrWhiteSpace( name ) )
				threadName = name.Trim();
			if( useTasks )
			{
				task = new Task( ThreadWrapper );
				if( threadName == null )
					threadName = "Unknown";
			}
			else
			{
				worker = new Thread( ThreadWrapper );
				worker.IsBackground = true;
				worker.Priority = ThreadPriority.BelowNormal;
			}
		}

		protected UiPureProcess(
			string name,
			bool useTasks,
			Action executeProc,
			Action beforeRunProc,
			Action<bool> afterRunProc
		)
			: this( name, useTasks )
		{
			if( executeProc == null )
				throw new ArgumentNullException( "executeProc not assigned" );
			this.executeProc = executeProc;
			this.afterRunProc = afterRunProc;
			this.beforeRunProc = beforeRunProc;
		}

		public UiPureProcess( Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false )
			: this( threadName, useTasks, executeProc, beforeRunProc, afterRunProc )
		{
			Start();
		}

		// In task mode alive from Start, even before the pool picks the task up, until it ends.
		public bool IsAlive { get { return task != null ? task.Status != TaskStatus.Created && !task.IsCompleted : worker.IsAlive; } }

		/// <summary>
		/// With no delegate given, a subclass must override Run, otherwise it throws
		/// NotImplementedException.
		/// </summary>
		protected virtual void Run()
		{
			if( executeProc != null ) { executeProc(); return; }
			throw new NotImplementedException();
		}
		/// <summary>
		/// Returning false makes Stop do nothing.
		/// </summary>
		protected virtual bool BeforeStopRequest() { return true; }
		protected virtual void BeforeRun() { }
		protected virtual void AfterRun( bool complete ) { }
		/// <summary>
		/// A supplied delegate replaces the overridable hook; the two never both run.
		/// </summary>
		protected virtual void DoBeforeRun() { if( beforeRunProc != null ) beforeRunProc(); else BeforeRun(); }
		protected virtual void DoAfterRun(bool complete) { if( afterRunProc != null ) afterRunProc( complete ); else AfterRun( complete ); }

		private void ThreadWrapper()
		{
			var isTask = task != null;
			if( isTask )
				lock( this )
					worker = Thread.CurrentThread;
			if( threadName != null ) {
				if( worker.Name == null )
					worker.Name = threadName.Trim();
				if( isTask )
					Debug.Print( "Задача '{0}' ({1}) запущена!", threadName, task.Id );
			}
			DoBeforeRun();
			// Interrupted until Run returns; a Stop that came before the task began skips Run.
			var interrupted = true;
			try
			{
				if( !stopRequested )
				{
					Run();
					interrupted = false;
				}
			}
			catch( ThreadAbortException )
			{ interrupted = true; }
			finally
			{
				// The after hook always runs, even after an abort or an exception from Run. It
				// gets true only when Run returned normally, and other exceptions still propagate
				// afterwards.
				try { DoAfterRun( !interrupted ); }
				finally
				{
					if( threadName != null && isTask )
						Debug.Print( "Задача '{0}' ({1}) завершилась {2}!",threadName, task.Id, interrupted ? "с прерыванием" : "успешно" );
				}
			}
		}

		protected void Start( bool underThisThread = false )
		{
			// Runs the whole body synchronously on the calling thread, without the IsAlive guard.
			if( underThisThread )
			{
				ThreadWrapper();
				return;
			}
			if( IsAlive )
				return;
			if( task != null )
				task.Start();
			else
				worker.Start();
		}
		public void Stop( bool wait = false )
		{
			if( !IsAlive || !BeforeStopRequest() )
				return;
			Thread target;
			lock( this )
			{
				stopRequested = true;
				target = worker;
			}
			// With no thread yet, the task has not begun, and stopRequested makes it skip Run when
			// it does.
			if( target == null )
			{
				if( wait )
					Join();
				return;
			}
			if( Application.MessageLoop )
			{
				// Under a message loop the abort is issued from a separate task, so the UI thread
				// is not blocked.
				var stopper = new UiPureProcess( () => worker.Abort(), null, null, "BkgThreadAbort", true );
				if( wait )
				{
					stopper.Join();
					Join();
				}
			}
			else
			{
				worker.Abort();
				if( wait )
					Join();
			}
		}

		public void Join()
		{
			if( !IsAlive )
				return;

			// Waits in 100 ms slices and calls DoEvents between them, so the UI stays responsive
			// during the wait.
			if( Application.MessageLoop )
			{
				while( task != null ? !task.Wait( JOIN_STEP_TIME ) : !worker.Join( JOIN_STEP_TIME ) )
					Application.DoEvents();
			}
			else if( task != null )
				task.Wait();
			else
				worker.Join();
		}
	}

	public class UiBackgroundProcess : UiPureProcess
	{
		protected Control invokeContext;

		protected UiBackgroundProcess( Control invokeContext, string name, bool useTasks )
			: base( name, useTasks )
		{
			CheckContext( invokeContext );
		}

		public UiBackgroundProcess( Control invokeContext, Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false )
			: base( threadName, useTasks, executeProc, beforeRunProc, afterRunProc )
		{
			CheckContext( invokeContext );
			Start();
		}

		/// <summary>
		/// Control.Invoke blocks the worker until the hook finishes on the UI thread, so the before
		/// hook completes before Run starts.
		/// </summary>
		protected sealed override void DoBeforeRun() { Invoke( () => base.DoBeforeRun() ); }
		protected sealed override void DoAfterRun( bool complete ) { Invoke( () => base.DoAfterRun( complete ) ); }

		private void CheckContext( Control invokeContext )
		{
			if( invokeContext == null )
				throw new ArgumentNullException( "invokeContext not assigned" );
			this.invokeContext = invokeContext;
		}

		public void Invoke( Action fn )
		{
			// Control.Invoke needs a window handle, so this polls every 100 ms until one exists.
			while( !invokeContext.IsHandleCreated )
				System.Threading.Thread.Sleep( 100 );
			invokeContext.Invoke( fn );
		}

		/// <summary>
		/// Sleeps delay milliseconds on a pool task, then calls executeProc as the after hook, on
		/// the UI thread when a control is given. The completion flag is ignored, so it runs even
		/// if interrupted.
		/// </summary>
		public static UiPureProcess DelayExecute( Control invokeContext, Action executeProc, int delay = 10 )
		{
			var threadName = String.Format( "DelayExecute {0}ms", delay );
			if( invokeContext != null )
				return new UiBackgroundProcess( invokeContext, () => Thread.Sleep( delay ), null, c => executeProc(), threadName, true );
			else
				return new UiPureProcess( () => Thread.Sleep( delay ), null, c => executeProc(), threadName, true );
		}
	}
}
