using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformTools.Tests
{
    /// <summary>
    /// What the tests share: the database settings from the environment and a message pump.
    /// </summary>
    internal static class TestHost
    {
        public static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(name + " is not set: run the tests through tests/run.sh");
            return value;
        }

        public static T Db<T>(T parameters) where T : class
        {
            dynamic p = parameters;
            p.Host = Setting("PT_DB_HOST");
            p.Port = int.Parse(Setting("PT_DB_PORT"));
            p.Login = Setting("PT_DB_LOGIN");
            p.Password = Setting("PT_DB_PASSWORD");
            return parameters;
        }

        /// <summary>
        /// Pumps window messages until the condition holds or the time runs out.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
