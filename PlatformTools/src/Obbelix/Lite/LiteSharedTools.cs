using System;
using BDConfigObbelix;
using PlatformTools;

namespace Obbelix.Lite
{
    /// <summary>
    /// Вспомогательные типы и функции, которые должны быть доступны и в STD, и в LITE.
    /// </summary>
    public static class LiteSharedTools
    {
        //
        // Текущая поддержка стандартного эмулятора состоит в использовании
        // общего значения пути и файла настроек.
        //

        /// <summary>
        /// "System\"
        /// </summary>
        public const string PATH_SYSTEM = @"System\";
        /// <summary>
        /// "Data\"
        /// </summary>
        public const string PATH_DATA = @"Data\";
        /// <summary>
        /// "Data\settings.xml"
        /// </summary>
        public const string FILE_SETTINGS = @"Data\settings.xml";

        // Ключи параметров настроек, должны быть общими для обеих частей
        private const string KEY_DB_USE = "database:use";

        private const string KEY_DB_NAME = "database/name";
        private const string KEY_DB_HOST = "database/host";
        private const string KEY_DB_PORT = "database/port";
        private const string KEY_DB_LOGIN = "database/login";
        private const string KEY_DB_PASS = "database/password";

        private const string KEY_DB_UPDATE = "database:update";

        private const string KEY_SH_ADMIN = "shell/elevate";

        /// <summary>
        /// Состояние БД для эмулятора.
        /// </summary>
        [Flags]
        public enum DatabaseState
        {
            /// <summary>
            /// Параметры еще не указаны.
            /// </summary>
            NotSet = 0,

            /// <summary>
            /// Использовать внешнюю БД.
            /// </summary>
            External = 0x1,

            /// <summary>
            /// Обновлять БД при запуске.
            /// </summary>
            AutoUpdate = 0x2
        };

        /// <summary>
        /// Получает параметры для доступа к внешней БД, указанные в настройках эмулятора.
        /// </summary>
        /// <param name="settings">Объект-реализация настроек для получения параметров.</param>
        /// <param name="state">Параметры для работы вовремя запуска эмулятора.</param>
        /// <returns>Объект или null, если в настройках нет информации о внешней БД</returns>
        public static BDConnectInfo GetExternalDatabaseParams(XmlSettings settings, out DatabaseState state)
        {
            // A null settings object is rejected before state is assigned, so the out value is
            // never set on that path.
            if (settings == null)
                throw new ArgumentNullException("settings");
            // The flags are read independently of the connection keys, so External can be reported
            // while the method still returns null.
            state = DatabaseState.NotSet;
            if (settings.GetKeyBool(KEY_DB_USE, false))
                state |= DatabaseState.External;
            if (settings.GetKeyBool(KEY_DB_UPDATE, false))
                state |= DatabaseState.AutoUpdate;

            var bdInfo = new BDConnectInfo();
            bdInfo.BDName = settings[KEY_DB_NAME];
            bdInfo.Host = settings[KEY_DB_HOST];
            // A missing port reads as 0, which fails the Port > 0 test below.
            bdInfo.Port = settings.GetKeyInt(KEY_DB_PORT, 0);
            bdInfo.LoginAdmin = settings[KEY_DB_LOGIN];
            bdInfo.PasswordAdm = settings[KEY_DB_PASS];

            // Returns null when any string is null or the port is not positive. Only a complete
            // set is handed back.
            return
                bdInfo.BDName != null &&
                bdInfo.Host != null &&
                bdInfo.Port > 0 &&
                bdInfo.LoginAdmin != null &&
                bdInfo.PasswordAdm != null
                  ? bdInfo
                  : null;
        }

        /// <summary>
        /// Устанавливает параметры для доступа к внешней БД в настройки эмулятора.
        /// </summary>
        /// <param name="settings">Объект-реализация настроек для записи параметров.</param>
        /// <param name="state">Состояние.</param>
        /// <param name="info">Объект или null, если доступна только встроенная БД</param>
        public static void SetExternalDatabaseParams(XmlSettings settings, DatabaseState state, BDConnectInfo info)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            // A flag counts only if its own bit is set. For example, External | AutoUpdate gives
            // true for both.
            bool external = (state & DatabaseState.External) == DatabaseState.External;

            // Both flags are stored before info is checked, so they are already written if the
            // exception below is thrown.
            settings.SetKeyValue(KEY_DB_USE, external);
            settings.SetKeyValue(KEY_DB_UPDATE, (state & DatabaseState.AutoUpdate) == DatabaseState.AutoUpdate);

            // With a null info and no External flag, the previously stored connection keys are
            // left as they were.
            if (info == null)
            {
                if (external)
                    throw new ArgumentNullException("info required");
            }
            else
            {
                settings.SetKeyValue(KEY_DB_NAME, info.BDName);
                settings.SetKeyValue(KEY_DB_HOST, info.Host);
                settings.SetKeyValue(KEY_DB_PORT, info.Port);
                settings.SetKeyValue(KEY_DB_LOGIN, info.LoginAdmin);
                settings.SetKeyValue(KEY_DB_PASS, info.PasswordAdm);
            }
        }

        /// <summary>
        /// Возвращает признак повышенных привилегий ("запуск от имени Администратора") для шелл-компонентов.
        /// </summary>
        /// <param name="settings">Настройки для чтения</param>
        /// <returns>Признак.</returns>
        public static bool GetShellElevate(XmlSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            // A missing key reads as false, so elevation stays off until it is set.
            return settings.GetKeyBool(KEY_SH_ADMIN, false);
        }

        /// <summary>
        /// Устанавливает признак повышенных привилегий ("запуск от имени Администратора") для шелл-компонентов.
        /// </summary>
        /// <param name="settings">Настройки для записи</param>
        /// <param name="use">Признак.</param>
        public static void SetShellElevate(XmlSettings settings, bool use)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            settings.SetKeyValue(KEY_SH_ADMIN, use);
        }
    }
}
