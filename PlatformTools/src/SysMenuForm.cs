namespace PlatformTools
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    /// <summary>
    /// Create SysMenu and <see cref="Form"/> with command buttons in Caption-bar.
    /// </summary>
    public class SysMenuForm : Form
    {
        /// <summary>
        /// WM_SYSCOMMAND.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// MF_STRING.
        /// </summary>
        private const int MF_STRING = 0x0000;
        /// <summary>
        /// MF_SEPARATOR.
        /// </summary>
        private const int MF_SEPARATOR = 0x0800;
        /// <summary>
        /// Команда панели заголовка окна.
        /// </summary>
        protected sealed class SysMenuCommand
        {
            /// <summary>
            /// Заголовок.
            /// </summary>
            public readonly string Caption;
            /// <summary>
            /// Выполнение.
            /// </summary>
            public readonly EventHandler Click;
            /// <summary>
            /// Создает экземпляр команды.
            /// </summary>
            /// <param name="click">Выполнение.</param>
            /// <param name="caption">Заголовок.</param>
            public SysMenuCommand(EventHandler click = null, string caption = null)
            {
                Caption = caption;
                Click = click;
            }
        }
        /// <summary>
        /// Command buttons.
        /// </summary>
        /// <returns>Command buttons.</returns>
        protected virtual IEnumerable<SysMenuCommand> GetSysMenuCommands()
        {
            return null;
        }
        /// <summary>
        /// Команды панели заголовка окна.
        /// </summary>
        private Dictionary<int, SysMenuCommand> sysCommands;

        /// <summary>
        /// Добавление команд в системное меню окна.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            // Cleared first because the handle can be created again, and the ids must then
            // describe the new window's menu.
            sysCommands = null;
            base.OnHandleCreated(e);
            var commands = GetSysMenuCommands();
            if (commands == null)
            {
                return; // no custom commands - default menu
            }

            // false returns the window's own modifiable copy of the system menu rather than
            // resetting it.
            var menu = NativeMethods.GetSystemMenu(Handle, false);
            // Ids start at 18 and grow by one per command, separators included. The dictionary
            // maps each id back to its command.
            var id = 18;
            sysCommands = new Dictionary<int, SysMenuCommand>();
            foreach (var command in commands)
            {
                // A command without Click becomes a separator; a null caption is passed as an
                // empty string.
                NativeMethods.AppendMenu(menu, command.Click == null ? MF_SEPARATOR : MF_STRING,
                    id, command.Caption ?? String.Empty);
                sysCommands.Add(id++, command);
            }
        }
        /// <summary>
        /// Lets the window procedure examine all messages for events.
        /// </summary>
        /// <param name="m">A Message , passed by reference, that represents the window message to process. </param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base processing runs first, so the standard system commands keep working and custom
            // handlers run after it.
            base.WndProc(ref m);
            if (sysCommands == null || m.Msg != WM_SYSCOMMAND)
            {
                return;
            }
            var commandId = (int)m.WParam;
            // Ids not in the table, such as standard commands, are ignored.
            if (!sysCommands.ContainsKey(commandId))
            {
                return;
            }
            var item = sysCommands[commandId];
            // Separators have no Click, so nothing runs for them.
            if (item.Click != null)
            {
                item.Click(item, EventArgs.Empty);
            }
        }
    }
}
