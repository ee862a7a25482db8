/*
 * Extension helpers for WPF controls. One fetches a named part from a control's template and casts
 * it. The other runs a callback on an object's dispatcher, either at once or after a delay on a
 * background task, and either blocking or queued.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PlatformTools.Wpf
{
    public static class WpfHelper
    {
        public static T TemplateFindName<T>(this Control control, String name)
        {
            // A part of another type throws InvalidCastException; a missing part yields null for
            // reference T.
            return (T)control.Template.FindName(name, control);
        }

        public static void Invoke(this DispatcherObject context, Action callback, Int32 delay = 0, Boolean async = false)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            if (delay < 0)
                throw new ArgumentOutOfRangeException("delay");

            // BeginInvoke queues and returns; Invoke blocks until the dispatcher has run the
            // callback.
            Action execute = () =>
            {
                if(async)
                    context.Dispatcher.BeginInvoke(callback);
                else
                    context.Dispatcher.Invoke(callback);
            };

            if (delay <= 0)
            {
                execute.Invoke();
                return;
            }

            // With a delay, the method returns at once and the wait runs on a thread-pool task.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ProcessHelper.Sleep(delay);

                execute.Invoke();
            });
        }
    }
}
