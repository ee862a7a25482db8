using System;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace PlatformTools
{
    /// <summary>
    /// Предоставляет основные процедуры работы с внедренным программным обеспечением.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Set at most once per process; the hook returns true to cancel closing.
        /// </summary>
        private static Func<bool> quitHook = null;

        /// <summary>
        /// Назначает обработчик закрытия программного обеспечения.
        /// </summary>
        /// <param name="hook">Обработчик закрытия программного обеспечения.</param>
        /// <exception cref="InvalidOperationException">
        /// Обработчик закрытия программного обеспечения уже назначен.
        /// </exception>
        public static void SetupQuitHook(Func<bool> hook)
        {
            if (hook == null) {
                throw new ArgumentNullException("hook");
            }
            else if (quitHook != null) {
                throw new InvalidOperationException("quit hook already assigned");
            }

            quitHook = hook;
        }

        /// <summary>
        /// Закрывает рабочую программу.
        /// </summary>
        public static void Quit()
        {
            // With no hook, or a hook that returns false, the process ends at once.
            if (quitHook != null && quitHook()) {
                return; // Пользователь отменил закрытие рабоче программы.
            }

            // Немедленное закрытие рабочей программы.
            Terminate();
        }

        /// <summary>
        /// Немедленно закрывает рабочую программу.
        /// </summary>
        public static void Terminate()
        {
            // Kill skips form closing events, finally blocks and pending writes.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Перезапускает текущую программу.
        /// </summary>
        /// <returns>
        /// <c>true</c> если перезапуск выполнен; иначе <c>false</c>.
        /// </returns>
        public static bool Restart()
        {
            // Relaunches the entry executable without the current command-line arguments.
            string name = Assembly.GetEntryAssembly().Location;
            // With no environment variables, the new instance starts through the shell. The
            // current one is killed only after Start succeeds, so both briefly run together.
            if (ExecuteProgramAsync(name))
            {
                Terminate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Загружает дочерний процесс указанной программы и возвращает код его завершения.
        /// </summary>
        /// <param name="fileName">Путь загружаемого приложения.</param>
        /// <param name="arguments">Аргументы запуска программы, разделенные пробелами.</param>
        /// <param name="envVars">
        /// Переменные окружения программы. Значением словаря является строка аргументов, разделенных пробелами.
        /// </param>
        /// <param name="stdError">
        /// При возврате метод заполняет это значение в случае успешного запуска дочерного приложения.
        /// Параметр является входным.
        /// </param>
        /// <returns>
        /// Код завершения дочернего процесса; <see cref="Int32.MinValue" /> если программа вызвала ошибку.
        /// </returns>
        public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> envVars, ref string stdError)
        {
            Process process = new Process();

            StringBuilder stdErrorBuf = new StringBuilder();
            StringBuilder stdOutputBuf = new StringBuilder();
            
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            // The child runs in its own executable's folder, not in the caller's current
            // directory.
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);

            // Redirection and EnvironmentVariables both require UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // A non-null stdError only switches capture on; its incoming value is discarded.
            process.StartInfo.RedirectStandardError = (stdError != null);
            process.StartInfo.RedirectStandardOutput = (stdError != null);

            if (stdError != null) {
                process.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                {
                    stdErrorBuf.AppendLine(e.Data);
                };

                // Standard output is read as well, so a child writing to it cannot block on a full
                // pipe; its text is not returned.
                process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e)
                {
                    stdOutputBuf.AppendLine(e.Data);
                };
            }

            if (envVars != null) {
                foreach (string key in envVars.Keys) {
                    // EnvironmentVariables starts as a copy of this process's environment, so a
                    // name already present takes the given value.
                    process.StartInfo.EnvironmentVariables[key] = envVars[key];
                }
            }
            
            try
            {
                // A failed start, including a missing file, ends in the catch and yields
                // Int32.MinValue.
                if (!process.Start()) {
                    throw new ApplicationException();
                }
                else if (stdError != null) {
                    process.BeginErrorReadLine();
                    process.BeginOutputReadLine();
                }

                // Blocks the calling thread, polling every 200 ms, until the child exits; no
                // window messages are pumped meanwhile.
                while (!process.HasExited) {
                    Sleep(200);
                }

                if (stdError != null) {
                    // stdError changes only when the child ran to exit; on failure the caller's
                    // value stays.
                    // HasExited can turn true before the asynchronous readers have reached the end
                    // of the streams; WaitForExit waits for them.
                    process.WaitForExit();
                    stdError = stdErrorBuf.ToString();
                }
            }
            catch
            {
                process.Dispose();
                return Int32.MinValue;
            }

            using (process)
                return process.ExitCode;
        }

        /// <summary>
        /// Загружает дочерний процесс указанной программы.
        /// </summary>
        /// <param name="fileName">Путь загружаемого приложения.</param>
        /// <param name="arguments">Аргументы запуска программы, разделенные пробелами.</param>
        /// <param name="envVars">
        /// Переменные окружения программы. Значением словаря является строка аргументов, разделенных пробелами.
        /// </param>
        /// <returns>
        /// <c>true</c> если программа успешно загружена; иначе <c>false</c>.
        /// </returns>
        public static bool ExecuteProgramAsync(string fileName, string arguments = null, Dictionary<string, string> envVars = null)
        {
            Process process = new Process();

            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = (envVars == null);
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
            
            if (envVars != null) {
                foreach (string key in envVars.Keys) {
                    process.StartInfo.EnvironmentVariables[key] = envVars[key];
                }
            }

            try
            {
                return process.Start();
            }
            catch
            {
                // Нет дествий.
            }
            finally
            {
                // The child runs on; only this object's handle is released.
                process.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Загружает дочерний процесс указанной программы и возвращает код его завершения.
        /// </summary>
        /// <param name="fileName">Путь загружаемого приложения.</param>
        /// <param name="arguments">Аргументы запуска программы, разделенные пробелами.</param>
        /// <param name="envVars">
        /// Переменные окружения программы. Значением словаря является строка аргументов, разделенных пробелами.
        /// </param>
        /// <returns>
        /// Код завершения дочернего процесса; <see cref="Int32.MinValue" /> если программа вызвала ошибку.
        /// </returns>
        public static int ExecuteProgram(string fileName, string arguments = null, Dictionary<string, string> envVars = null)
        {
            // A null stdError turns capture off.
            string error = null;
            return ProcessHelper.ExecuteProgram(fileName, arguments, envVars, ref error);
        }

        /// <summary>
        /// Асинхронно выполняет указанный делегат. делегат выполняется в окне главной формы программы.
        /// </summary>
        /// <param name="callback">Исполнямый делегат в контексте потока главной формы программы.</param>
        /// <param name="queue">Режим исполнения делегата модально (<b>false</b>) или немодально (<b>true</b>).</param>
        /// <exception cref="ArgumentNullException">Аргумент <paramref name="callback" /> имеет значение null.</exception>
        public static void Invoke(Action callback, bool queue = false)
        {
            if (callback == null) {
                throw new ArgumentNullException("invoke callback");
            }

            var form = GuiHelper.MainForm;
            // Before the main form exists, or when already on its thread, the callback runs
            // synchronously on the caller.
            if (form == null || !form.InvokeRequired) {
                callback(); // Нет вызова в потоке платформы или до инициализации формы.
                return;
            }

            if (queue) {
                // A separate thread waits in Invoke so the caller returns at once. An exception
                // from the callback is raised on that thread, not to the caller.
                new Thread(delegate()
                {
                    form.Invoke(callback);
                }).Start();
            }
            else {
                // Blocks until the callback finishes on the UI thread, and its exceptions reach
                // the caller.
                form.Invoke(callback);
            }
        }

        /// <summary>
        /// Возвращает значение, показывающее, что текущий поток выполнения является главным потоком графического интерфейса.
        /// </summary>
        public static bool IsPrimaryThread
        {
            get
            {
                // False until the main form exists, even on the UI thread.
                return (GuiHelper.MainForm != null) && !GuiHelper.MainForm.InvokeRequired;
            }
        }

        /// <summary>
        /// Приостанавливает текущей поток выполнения на n-миллисекунд и обрабатывает связанные
        /// события графического интерфейса.
        /// </summary>
        public static void ThreadIdle()
        {
            // Обработать необходимые сообщения операционной системы для корректной перерисовки окон
            // с учетом гарантированного возврата управления в главный поток текущей программы вовремя
            // e.DoWork события BackgroundWorker.
            if (IsPrimaryThread) {
                // Messages are pumped only on the UI thread; elsewhere the call just sleeps.
                Application.DoEvents();
            }

            Sleep(10); // Покой потока выполнения на 10 мс.
        }

        /// <summary>
        /// Приостанавливает текущей поток выполнения на n-миллисекунд.
        /// </summary>
        /// <param name="ms">Приостанавливаемое время в ms.</param>
        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }
    }
}
