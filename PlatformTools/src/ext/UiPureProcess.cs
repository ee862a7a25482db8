/*
 * A background process whose hooks run directly on its own thread or task, with no marshalling to
 * a UI control. The public constructor starts it at once; the protected ones leave Start to a
 * subclass, which customizes through BeforeRun and AfterRun.
 */
using System;

namespace PlatformTools.ext
{
    public class UiPureProcess : UiBaseProcess
    {
        protected UiPureProcess(string name, bool useTasks) : base(name, useTasks) { }

        protected UiPureProcess(string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc)
            : base(name, useTasks, executeProc, beforeRunProc, afterRunProc) { }

        public UiPureProcess(Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false)
            : base(executeProc, beforeRunProc, afterRunProc, threadName, useTasks) { }

        protected sealed override void DoBeforeRun() { base.DoBeforeRun(); }

        protected sealed override void DoAfterRun(bool complete) { base.DoAfterRun(complete); }

    }
}
