/*
 * Tests the process helpers in the root namespace and in ext side by side. Background processes
 * must run their work on their own thread and their before and after hooks on the form's thread.
 * DelayExecute must defer a call. Stop and AbortSelf must end a process with complete set to
 * false. A process made inside a task must follow that task's scheduler. External programs must
 * report their exit code and error output, and the quit hook and Invoke must behave as the
 * assertions require. The UI tests show a Form first and pass it to the calls that take one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PlatformTools.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// Aborts itself from Run and keeps the flag AfterRun receives in Complete, so the test can
        /// see whether the run counted as complete.
        /// </summary>
        private sealed class Interrupted : UiPureProcess
        {
            public Interrupted() : base("interrupted", false)
            {
                // Start is the constructor's last step, so creating the object launches the run
                // and nothing more is needed before Join.
                Start();
            }

            public bool? Complete;

            protected override void Run()
            {
                // The test expects this message to appear as ErrorMessage and AfterRun to receive
                // false.
                AbortSelf("stopped halfway");
            }

            protected override void AfterRun(bool complete)
            {
                Complete = complete;
            }
        }

        /// <summary>
        /// Has no AfterRun override, so the test can only watch ErrorMessage to learn that the
        /// abort happened.
        /// </summary>
        private sealed class ExtInterrupted : ext.UiPureProcess
        {
            public ExtInterrupted() : base("interrupted", true)
            {
                Start();
            }

            protected override void Run()
            {
                AbortSelf("ext stopped");
            }
        }

        [Fact]
        public void BackgroundProcessRunsOnItsThreadAndHooksOnTheUiThread()
        {
            // The id of the thread that owns the form; each hook's thread id is compared with it.
            var ui = Thread.CurrentThread.ManagedThreadId;
            using (var form = new Form())
            {
                form.Show();
                // Runs the same checks once with the root UiBackgroundProcess (false) and once
                // with ext's (true).
                foreach (var extVersion in new[] { false, true })
                {
                    var threads = new List<int>();
                    bool? complete = null;
                    // Each delegate appends the id of the thread it runs on, in the order before,
                    // run, after; this gives threads[0], [1] and [2].
                    Action run = () => threads.Add(Thread.CurrentThread.ManagedThreadId);
                    Action before = () => threads.Add(Thread.CurrentThread.ManagedThreadId);
                    Action<bool> after = c => { threads.Add(Thread.CurrentThread.ManagedThreadId); complete = c; };
                    // The object is not kept: constructing it is enough to start the work.
                    if (extVersion)
                        new ext.UiBackgroundProcess(form, run, before, after, "work", true);
                    else
                        new UiBackgroundProcess(form, run, before, after, "work");
                    // The after hook sets complete last, so once it has a value all three ids are
                    // recorded.
                    Assert.True(TestHost.PumpUntil(() => complete.HasValue));
                    // Index 0 is the before hook on the UI thread, 1 is the work off it, and 2 is
                    // the after hook back on it.
                    Assert.Equal(ui, threads[0]);
                    Assert.NotEqual(ui, threads[1]);
                    Assert.Equal(ui, threads[2]);
                    Assert.True(complete);
                }

                var delayed = 0;
                var started = DateTime.Now;
                // The call runs on the UI thread after 200 ms; the returned object's IsAlive is
                // checked later.
                var delay = UiBackgroundProcess.DelayExecute(form, () => delayed = Thread.CurrentThread.ManagedThreadId, 200);
                Assert.True(TestHost.PumpUntil(() => delayed != 0));
                Assert.Equal(ui, delayed);
                // 190 rather than 200 leaves 10 ms of slack for DateTime.Now's granularity.
                Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(190));
                var extDelayed = false;
                // ext's DelayExecute is given no form. Join waits for it, and SpinUntil then
                // allows up to 2 s for the flag.
                var extDelay = ext.UiBackgroundProcess.DelayExecute(null, () => extDelayed = true, 50);
                extDelay.Join();
                Assert.True(SpinWait.SpinUntil(() => extDelayed, 2000));
                // A task's work has ended although its pool thread lives on.
                Assert.True(TestHost.PumpUntil(() => !delay.IsAlive && !extDelay.IsAlive, 2000));
            }
        }

        [Fact]
        public void StopAndInterruptEndTheProcessIncomplete()
        {
            bool? complete = null;
            var running = new ManualResetEvent(false);
            // The work signals running, then sleeps 60 s, so only Stop can end it within the test.
            // There is no before hook.
            var process = new UiPureProcess(() => { running.Set(); Thread.Sleep(60000); }, null, c => complete = c, "sleeper");
            Assert.True(running.WaitOne(2000));
            // The assertions follow at once, so Stop(true) must return only after the thread has
            // ended and the after hook has received false.
            process.Stop(true);
            Assert.False(process.IsAlive);
            Assert.False(complete);

            var interrupted = new Interrupted();
            // AfterRun writes Complete on the process's thread, so Join comes before the read.
            interrupted.Join();
            Assert.False(interrupted.Complete);
            Assert.Equal("stopped halfway", interrupted.ErrorMessage);

            var extInterrupted = new ExtInterrupted();
            // No Join is used here; the test polls ErrorMessage for up to 2 s.
            Assert.True(SpinWait.SpinUntil(() => extInterrupted.ErrorMessage != null, 2000));
            Assert.Equal("ext stopped", extInterrupted.ErrorMessage);

            bool? extComplete = null;
            // The same event is reused for the ext sleeper.
            running.Reset();
            var extProcess = new ext.UiPureProcess(() => { running.Set(); Thread.Sleep(60000); }, null, c => extComplete = c, "sleeper");
            Assert.True(running.WaitOne(2000));
            extProcess.Stop(true);
            Assert.False(extComplete);
        }

        /// <summary>
        /// Runs each task 200 ms after it is queued, on a thread of its own: a pool that is slow to
        /// begin work.
        /// </summary>
        private sealed class LateScheduler : TaskScheduler
        {
            /// <summary>
            /// Each task starts on a new thread only after a 200 ms sleep, which leaves a window in
            /// which a queued process has not begun.
            /// </summary>
            protected override void QueueTask(Task task)
            {
                new Thread(() => { Thread.Sleep(200); TryExecuteTask(task); }).Start();
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                // Refusing inline execution sends every task through QueueTask's delay, even one
                // that is being waited on.
                return false;
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                return null;
            }
        }

        [Fact]
        public async Task TasksNotYetBegunAreJoinedOrStopped()
        {
            var ran = new List<string>();
            bool? complete = null, extComplete = null;
            // A process made inside a task queues its own task on that task's scheduler.
            await Task.Factory.StartNew(() =>
            {
                // Per the comment above, the fifth argument set to true makes each process queue
                // on LateScheduler. Join must therefore wait through the 200 ms delay, and "root"
                // and "ext" precede "joined".
                new UiPureProcess(() => ran.Add("root"), null, null, "late", true).Join();
                new ext.UiPureProcess(() => ran.Add("ext"), null, null, "late", true).Join();
                ran.Add("joined");
                // Stop(true) is called straight after creation, inside the 200 ms before the task
                // starts. The after hook is expected to receive false.
                new UiPureProcess(() => ran.Add("stopped"), null, c => complete = c, "early", true).Stop(true);
                new ext.UiPureProcess(() => ran.Add("stopped"), null, c => extComplete = c, "early", true).Stop(true);
            }, CancellationToken.None, TaskCreationOptions.None, new LateScheduler());
            // Only the three joined entries are expected; the stopped processes add nothing.
            Assert.Equal(new[] { "root", "ext", "joined" }, ran);
            Assert.False(complete);
            Assert.False(extComplete);
        }

        [Fact]
        public void ProgramsRunWithTheirExitCodeAndErrorOutput()
        {
            string error = string.Empty;
            // With ref error, standard error is collected into error, and the return value is the
            // exit code, here 3.
            Assert.Equal(3, ProcessHelper.ExecuteProgram("/bin/sh", "-c \"echo broken >&2; exit 3\"", null, ref error));
            Assert.Equal("broken", error.Trim());
            // The dictionary is added to the child's environment, so test sees 7 and the exit code
            // is 0.
            Assert.Equal(0, ProcessHelper.ExecuteProgram("/bin/sh", "-c \"test $PT_VALUE = 7\"", new Dictionary<string, string> { { "PT_VALUE", "7" } }));
            // A program that cannot be started gives int.MinValue instead of an exception.
            Assert.Equal(int.MinValue, ProcessHelper.ExecuteProgram("/no/such/program"));
            // A variable the environment already has is given the new value.
            var home = new Dictionary<string, string> { { "HOME", "/pt" } };
            // HOME already exists in the environment; the child must see /pt, for both the root
            // and the ext helper.
            Assert.Equal(0, ProcessHelper.ExecuteProgram("/bin/sh", "-c \"test $HOME = /pt\"", home));
            Assert.Equal(0, ext.ProcessHelper.ExecuteProgram("/bin/sh", "-c \"test $HOME = /pt\"", home));
            Assert.Equal(5, ext.ProcessHelper.ExecuteProgram("/bin/sh", "-c \"echo ext >&2; exit 5\"", null, ref error));
            Assert.Equal("ext", error.Trim());

            // GetTempFileName creates the file, so it is deleted first; File.Exists can then only
            // become true through the child's touch.
            var marker = Path.GetTempFileName();
            File.Delete(marker);
            // The async call returns true once the program is launched; the file appears later, so
            // the test polls for up to 5 s.
            Assert.True(ProcessHelper.ExecuteProgramAsync("/bin/sh", "-c \"touch " + marker + "\"", new Dictionary<string, string>()));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(marker), 5000));
            File.Delete(marker);
            // For a missing program, ext's async call returns false.
            Assert.False(ext.ProcessHelper.ExecuteProgramAsync("/no/such/program", null, new Dictionary<string, string>()));
        }

        [Fact]
        public void QuitHookCanRefuseAndInvokeRunsOnThePrimaryThread()
        {
            var asked = 0;
            // ++asked > 0 is true on every call, starting from 1; the test expects Quit to ask the
            // hook exactly once.
            ProcessHelper.SetupQuitHook(() => ++asked > 0);
            ProcessHelper.Quit();
            Assert.Equal(1, asked);
            // A second hook on the root ProcessHelper throws InvalidOperationException; ext keeps
            // its own hook and accepts one.
            Assert.Throws<InvalidOperationException>(() => ProcessHelper.SetupQuitHook(() => true));
            ext.ProcessHelper.SetupQuitHook(() => true);
            ext.ProcessHelper.Quit();

            using (var form = new Form())
            {
                form.Show();
                // The test thread, which owns the form, counts as the primary thread.
                Assert.True(ProcessHelper.IsPrimaryThread);
                var ui = Thread.CurrentThread.ManagedThreadId;
                var ran = new List<int>();
                // Both Invoke calls come from a worker thread; each delegate records its thread
                // id, and both ids are expected to be the UI thread's.
                var worker = new Thread(() =>
                {
                    ProcessHelper.Invoke(() => ran.Add(Thread.CurrentThread.ManagedThreadId));
                    ext.ProcessHelper.Invoke(() => ran.Add(Thread.CurrentThread.ManagedThreadId), true);
                });
                worker.Start();
                // The delegates run on the UI thread, so the test waits through PumpUntil rather
                // than joining the worker.
                Assert.True(TestHost.PumpUntil(() => ran.Count == 2));
                Assert.Equal(new[] { ui, ui }, ran);
            }
        }
    }
}
