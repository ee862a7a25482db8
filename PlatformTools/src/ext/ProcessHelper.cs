/*
 * Static helpers for ending or restarting the running program, launching other programs, and
 * running code on the main form's UI thread. Quit consults an optional hook that can cancel
 * termination, while Terminate kills the process outright with no cleanup. ExecuteProgram blocks
 * until the child exits and can capture its error output; ExecuteProgramAsync only starts the
 * child. Invoke and IsPrimaryThread both rely on GuiHelper.MainForm to tell the UI thread from
 * others.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace PlatformTools.ext
{
	public static class ProcessHelper
	{
		private static Func<bool> quitHook;

		/// <summary>
		/// The hook can be set only once; a second call throws.
		/// </summary>
		public static void SetupQuitHook(Func<bool> hook) {
			if (hook == null) throw new ArgumentNullException(nameof(hook));
			if (quitHook != null) throw new InvalidOperationException("quit hook already assigned");
			quitHook = hook;
		}

		public static void Quit() {
			// A hook returning true cancels the quit; otherwise, or with no hook, the process is
			// killed.
			if (quitHook != null && quitHook()) return;
			Terminate();
		}

		public static void Terminate() => Process.GetCurrentProcess().Kill();

		/// <summary>
		/// Starts a new copy of the entry assembly and then kills this process; returns false if
		/// the launch failed, leaving this process running.
		/// </summary>
		public static bool Restart() {
			if (ExecuteProgramAsync(System.Reflection.Assembly.GetEntryAssembly().Location)) {
				Terminate();
				return true;
			} return false;
		}

		/// <summary>
		/// Passing a non-null stdError turns on output capture and receives the collected error
		/// text; passing null skips redirection. Returns the child's exit code, or int.MinValue if
		/// it could not be started or any step threw.
		/// </summary>
		public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> envVars, ref string stdError) {
			var proc = new Process();
			var stdErrorBuf = new StringBuilder();
			var stdOutputBuf = new StringBuilder();

			proc.StartInfo.FileName = fileName;
			proc.StartInfo.Arguments = arguments;
			proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);

			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.RedirectStandardError = stdError != null;
			proc.StartInfo.RedirectStandardOutput = stdError != null;

			if (stdError != null) {
				proc.ErrorDataReceived += (s, e) => stdErrorBuf.AppendLine(e.Data);
				proc.OutputDataReceived += (s, e) => stdOutputBuf.AppendLine(e.Data);
			}

			if (envVars != null)
				foreach (var key in envVars.Keys)
					proc.StartInfo.EnvironmentVariables[key] = envVars[key];

			try {
				if (!proc.Start())
					throw new ApplicationException();
				if (stdError != null) {
					proc.BeginErrorReadLine();
					proc.BeginOutputReadLine();
				}
				// Polls every 200 ms rather than blocking in a single wait.
				while (!proc.HasExited)
					Sleep(200);
				if (stdError != null) {
					// The asynchronous readers may still be draining the streams; WaitForExit waits for them.
					proc.WaitForExit();
					stdError = stdErrorBuf.ToString();
				}
			} catch {
				proc.Dispose();
				return int.MinValue;
			}

			using (proc)
				return proc.ExitCode;
		}

		public static bool ExecuteProgramAsync(string fileName, string arguments = null, Dictionary<string, string> envVars = null) {
			var proc = new Process();
			proc.StartInfo.FileName = fileName;
			proc.StartInfo.Arguments = arguments;
			// Custom environment variables require UseShellExecute to be false, so the shell is
			// used only when none are given.
			proc.StartInfo.UseShellExecute = envVars == null;
			proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);

			if (envVars != null)
				foreach (var key in envVars.Keys)
					proc.StartInfo.EnvironmentVariables[key] = envVars[key];
			try {
				return proc.Start();
			} catch {
			} finally {
				// The child runs on; only this object's handle is released.
				proc.Dispose();
			}

			return false;
		}

		public static int ExecuteProgram(string fileName, string arguments = null, Dictionary<string, string> envVars = null) {
			string stdErr = null;
			return ExecuteProgram(fileName, arguments, envVars, ref stdErr);
		}

		/// <summary>
		/// Runs the callback inline when there is no main form or the caller is already on its
		/// thread. Otherwise, with queue false it blocks until the UI thread has run it; with queue
		/// true a new thread makes that blocking call so the caller returns at once.
		/// </summary>
		public static void Invoke(Action callback, bool queue = false) {
			if (callback == null)
				throw new ArgumentNullException("invoke callback");

			var frm = GuiHelper.MainForm;
			if (frm == null || !frm.InvokeRequired) {
				callback();
				return;
			}

			if (queue) {
				new Thread(() => frm.Invoke(callback)).Start();
			} else {
				frm.Invoke(callback);
			}
		}

		/// <summary>
		/// False when no main form exists, even on the thread that will later own it.
		/// </summary>
		public static bool IsPrimaryThread => GuiHelper.MainForm != null && GuiHelper.MainForm.InvokeRequired == false;

		/// <summary>
		/// On the UI thread, pending window messages are processed before the 10 ms pause so the
		/// interface stays responsive during waits.
		/// </summary>
		public static void ThreadIdle() {
			if (IsPrimaryThread)
				Application.DoEvents();

			Sleep(10);
		}

		public static void Sleep(int ms) => Thread.Sleep(ms);
	}
}
