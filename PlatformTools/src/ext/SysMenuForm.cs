/*
 * A form base class that adds commands from a subclass to the window's system menu each time the
 * window handle is created. When the menu sends WM_SYSCOMMAND with one of those ids, WndProc calls
 * that command's Click. A command without a Click handler is still shown, but greyed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public class SysMenuForm : Form
    {
        protected sealed class SysMenuCommand
        {
            public readonly string Caption;
            public readonly EventHandler Click;

            public SysMenuCommand(EventHandler click = null, string caption = null)
            {
                Caption = caption;
                Click = click;
            }
        }

        private Dictionary<int, SysMenuCommand> sysCommands;

        protected virtual IEnumerable<SysMenuCommand> GetSysMenuCommands()
        {
            return null;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Cleared first so that a handle recreated without commands does not dispatch stale
            // ids.
            sysCommands = null;
            base.OnHandleCreated(e);
            IEnumerable<SysMenuCommand> commands = GetSysMenuCommands();
            if (commands == null) return;
            IntPtr handle = NativeMethods.GetSystemMenu(Handle, false);
            // Ids start at 18 and increase by one per command; each id is the dictionary key that
            // comes back in WParam.
            int commandId = 18;
            sysCommands = new Dictionary<int, SysMenuCommand>();
            foreach (SysMenuCommand command in commands)
            {
                NativeMethods.AppendMenu(handle, command.Click != null ? 0 : (int)NativeMethods.MenuFlags.MfGrayed,
                    commandId, command.Caption ?? string.Empty);
                sysCommands.Add(commandId++, command);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if ((sysCommands == null) || (m.Msg != (int)NativeMethods.WindowsMessages.WmSysCommand)) return;
            int commandId = (int)m.WParam;
            if (!sysCommands.ContainsKey(commandId)) return;
            SysMenuCommand command = sysCommands[commandId];
            // The default handling has already run; the sender passed is the command object
            // itself.
            if (command.Click != null) command.Click(command, EventArgs.Empty);
        }
    }
}
