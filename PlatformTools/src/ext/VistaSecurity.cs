/*
 * Helpers for User Account Control: a Windows version check (6.0 or later), a shield icon on a
 * button, a check for membership in the administrators role, and a relaunch of the running
 * executable with elevation.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public static class VistaSecurity
    {
        public static bool Supported { get { return Environment.OSVersion.Version >= new Version(6, 0); } }

        public static void SetButtonIconUAC(Button button)
        {
            button.FlatStyle = FlatStyle.System;//без этого флага кнопка не будет выглядеть как надо, но при этом цвета не будут работать
            if (String.IsNullOrEmpty(button.Text)) button.Text = " ";
            // Reading button.Handle creates the window handle if needed before the message is
            // sent.
            NativeMethods.SendMessage(button.Handle, NativeMethods.BCM_SETSHIELD, NativeMethods.NullHandle, NativeMethods.OneHandle);//засовываем щит
        }

        public static bool IsAdmin()
        {
            //http://stackoverflow.com/questions/133031/how-to-check-for-administrative-permissions-in-c
            try 
            {
                System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                // Any access or security error while reading the identity is reported as not an
                // administrator.
                return wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException) { return false; }
            catch (System.Security.SecurityException) { return false; }
        }

        public static bool RestartElevated()
        {
            ProcessStartInfo elevated = new ProcessStartInfo();
            elevated.UseShellExecute = true;
            elevated.WorkingDirectory = Environment.CurrentDirectory;
            elevated.FileName = Application.ExecutablePath;
            // With shell execution the runas verb asks for elevation; no command-line arguments
            // are passed to the new instance.
            elevated.Verb = "runas";
            try
            {
                Process.Start(elevated);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false; //If cancelled and not restarted, do nothing
            }
            // The current application is asked to exit only after the new one has launched.
            Application.Exit();
            return true;
        }

    }
}
