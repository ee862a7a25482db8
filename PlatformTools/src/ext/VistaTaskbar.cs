/*
 * Sets the progress state and value shown on a form's taskbar button through the shell's
 * ITaskbarList3 COM interface. Before Windows 7 both calls do nothing, apart from argument checks.
 * The COM object is created on first use and cached in a static field shared by all forms.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public static partial class VistaTaskbar
    {
        /// <summary>
        /// Created by the first call to either method and reused afterwards.
        /// </summary>
        private static ITaskbarList3 taskbarInstance;

        public static void SetState(Form form, States state)
        {
            if (form == null) throw new ArgumentNullException("form");
            if (ProgressSupported)
            {
                if (taskbarInstance == null) taskbarInstance = new TaskbarInstance() as ITaskbarList3;
                taskbarInstance.SetProgressState(form.Handle, state);
            }
        }

        public static void SetValue(Form form, double progressValue, double progressMax)
        {
            if (form == null) throw new ArgumentNullException("form");
            // Negative values are rejected; the ulong casts below truncate fractions, e.g. 2.7
            // becomes 2.
            if (progressMax < 0 || progressValue < 0) throw new IndexOutOfRangeException();
            if (ProgressSupported)
            {
                if (taskbarInstance == null) taskbarInstance = new TaskbarInstance() as ITaskbarList3;
                taskbarInstance.SetProgressValue(form.Handle, (ulong)progressValue, (ulong)progressMax);
            }
        }

        #region internal

        /// <summary>
        /// Taskbar progress (ITaskbarList3) came with Windows 7, version 6.1.
        /// </summary>
        private static bool ProgressSupported { get { return Environment.OSVersion.Version >= new Version(6, 1); } }

        /// <summary>
        /// COM calls methods by slot position, so methods must stay in this order: those of
        /// ITaskbarList, then ITaskbarList2, then ITaskbarList3. With PreserveSig and a void
        /// return, failure codes are not turned into exceptions.
        /// </summary>
        [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITaskbarList3
        {
            // ITaskbarList
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void HrInit();
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void AddTab(IntPtr hwnd);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void DeleteTab(IntPtr hwnd);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void ActivateTab(IntPtr hwnd);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void SetActiveAlt(IntPtr hwnd);

            // ITaskbarList2
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

            // ITaskbarList3
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void SetProgressState(IntPtr hwnd, States state);
        }

        #endregion

        #region nested classes

        /// <summary>
        /// Passed unchanged to SetProgressState.
        /// </summary>
        public enum States
        {
            NoProgress = 0x00000000,
            Indeterminate = 0x00000001,
            Normal = 0x00000002,
            Error = 0x00000004,
            Paused = 0x00000008,
        }

        #endregion
    }
}
