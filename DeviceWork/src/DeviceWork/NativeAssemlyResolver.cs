/*
 * Supplies assembly files the runtime cannot find by itself, from a folder under the application
 * base with x86 and x64 subfolders or from explicit per-platform paths. Activate hooks
 * AssemblyResolve once. AddAssembly registers name prefixes. The handler reads the registrations
 * at resolve time, so they can be added before or after Activate, but nothing is resolved until
 * Activate has run. One lock on the dictionary guards activation, registration and lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using Logging;

namespace DeviceWork
{
    public static class NativeAssemlyResolver
    {
        private static string relativePath;
        private static AppDomain currentDomain;
        private static readonly Dictionary<string, AssemblyItem> assemblies = new Dictionary<string, AssemblyItem>();

        /// <summary>
        /// Only the first call takes effect; later calls return false and keep the first path and
        /// domain. A null domain means the current one.
        /// </summary>
        public static bool Activate(string path, AppDomain domain = null)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            lock (assemblies)
            {
                if (relativePath != null)
                    return false;
                // The default layout appends "x64\Name.dll" or "x86\Name.dll" directly to this
                // text, so the path should end with a backslash.
                relativePath = path.Trim();
                currentDomain = domain ?? AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += new ResolveEventHandler(_AssemblyResolver);
            }
            Log(false, "Registered on path \"{0}\"...", AbsolutePath);
            return true;
        }

        public static void AddAssembly(string assemblyName)
        {
            AddAssembly(assemblyName, string.Empty, string.Empty);
        }

        /// <summary>
        /// Either both platform paths are empty, which selects the default layout, or both are set.
        /// A mix of the two, or an empty name, throws ArgumentException. Registering a name again
        /// replaces its paths.
        /// </summary>
        public static void AddAssembly(string assemblyName, string pathX86, string pathX64)
        {
            pathX86 = pathX86 ?? string.Empty;
            pathX64 = pathX64 ?? string.Empty;
            assemblyName = assemblyName ?? string.Empty;
            if (assemblyName.Length == 0 || (pathX86.Length == 0) != (pathX64.Length == 0))
                throw new ArgumentException();

            lock (assemblies)
            {
                AssemblyItem item = new AssemblyItem { x86 = pathX86.Trim(), x64 = pathX64.Trim() };
                if (assemblies.ContainsKey(assemblyName))
                    assemblies[assemblyName] = item;
                else
                    assemblies.Add(assemblyName, item);
            }
            Log(false, "Append assembly \"{0}\"!", assemblyName);
        }

        private static string AbsolutePath
        {
            get { return currentDomain.BaseDirectory + relativePath; }
        }

        private static void Log(bool isError, string format, params object[] param)
        {
            string message = string.Format("[{0}] {1}", typeof(NativeAssemlyResolver).Name, string.Format(format, param));
            if (isError)
                Logger.Error(message);
            else
                Logger.Info(message);
        }

        /// <summary>
        /// The display name is cut at the first comma, so "DeviceCPPExtract, Version=..." becomes
        /// "DeviceCPPExtract". The first key in dictionary order that begins the name wins, and the
        /// default path uses the key, not the requested name.
        /// </summary>
        private static Assembly _AssemblyResolver(object sender, ResolveEventArgs args)
        {
            string name = args.Name;
            int comma = name.IndexOf(',');
            if (comma > 0)
                name = name.Substring(0, comma);

            string path = null;
            lock (assemblies)
            {
                foreach (string key in assemblies.Keys)
                {
                    if (name.IndexOf(key) == 0)
                    {
                        AssemblyItem item = assemblies[key];
                        StringBuilder sb = new StringBuilder(AbsolutePath);
                        // Checking x86 alone is enough because AddAssembly stores both paths set
                        // or both empty.
                        if (string.IsNullOrEmpty(item.x86))
                            sb.AppendFormat("x{0}\\{1}.dll", Environment.Is64BitProcess ? "64" : "86", key);
                        else
                            sb.Append(Environment.Is64BitProcess ? item.x64 : item.x86);
                        path = sb.ToString();
                        break;
                    }
                }
            }

            if (path == null)
            {
                // Names ending in ".resources" or "NLog" return null without an error entry.
                if (!name.EndsWith(".resources") && !name.EndsWith("NLog"))
                    Log(true, "Required assembly \"{0}\" not found!", name);
                return null;
            }

            Log(false, "Try to load assembly {0} from \"{1}\"...", name, path);
            try
            {
                // On failure the handler logs and returns null, leaving the runtime to report its
                // own load error.
                return Assembly.UnsafeLoadFrom(path);
            }
            catch (Exception ex)
            {
                Log(true, "Unable to load native library \"{0}\"!", name);
                Logger.Error(ex, "Exception:");
                return null;
            }
        }

        private class AssemblyItem
        {
            public string x86;
            public string x64;
        }
    }
}
