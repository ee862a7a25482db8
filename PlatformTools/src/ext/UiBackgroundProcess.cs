/*
 * Runs a background process whose before and after hooks are marshalled onto the UI thread of a
 * given control, while the body runs on a background thread or pool task. Each hook call blocks
 * the worker until the control's thread has finished it. The public constructor starts the process
 * at once; the protected one leaves Start to a subclass. DelayExecute sleeps in the background and
 * then runs an action as the after hook, on the control's thread when a control is given and on
 * the worker otherwise.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public class UiBackgroundProcess : UiBaseProcess
    {
        protected Control invokeContext;

        //===============
        protected UiBackgroundProcess(Control invokeContext, string name, bool useTasks) : base(name, useTasks)
        {
            CheckContext(invokeContext);
        }

        public UiBackgroundProcess(Control invokeContext, Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false)
            : base(threadName, useTasks, executeProc, beforeRunProc, afterRunProc)
        {
            CheckContext(invokeContext);
            Start();
        }

        /// <summary>
        /// Sealed so that subclasses customize through BeforeRun and AfterRun, which still run on
        /// the control's thread.
        /// </summary>
        protected sealed override void DoBeforeRun() { Invoke(() => base.DoBeforeRun()); }

        protected sealed override void DoAfterRun(bool complete) { Invoke(() => base.DoAfterRun(complete)); }

        private void CheckContext(Control invokeContext)
        {
            if (invokeContext == null) throw new ArgumentNullException("invokeContext not assigned");
            this.invokeContext = invokeContext;
        }

        /// <summary>
        /// Control.Invoke waits until the control's thread has run the delegate.
        /// </summary>
        public void Invoke(Action fn)//т.е. блокирующий вызов, следовательно сделан только с наиболее типовой сигнатурой
        {
            while (!invokeContext.IsHandleCreated) Thread.Sleep(100);//необходимо дождаться создания хендла чтоб вызвать контрол, ибо они создаются как только активируются, а не при создании.
            invokeContext.Invoke(fn);
        }

        /// <summary>
        /// The after hook ignores its complete flag, so executeProc runs even if the delay was
        /// stopped early.
        /// </summary>
        public static UiBaseProcess DelayExecute(Control invokeContext, Action executeProc, int delay = 10)
        {
            string threadName = string.Format("DelayExecute {0}ms", delay);
            if (invokeContext != null)
                return new UiBackgroundProcess(invokeContext, () => Thread.Sleep(delay), null, (c) => executeProc(), threadName, true);
            else
                return new UiPureProcess(() => Thread.Sleep(delay), null, (c) => executeProc(), threadName, true);
        }

    }
}
