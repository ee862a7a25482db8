using System;
using System.Threading;
using System.Windows.Forms;
using DeviceWork;

namespace PlatformTools
{
// ReSharper disable once CheckNamespace

    #region Helper class BelriniaApplication
    /// <summary>Необходимо создавать интстанс класса в начале метода Main взамен статического класса Application и в качестве единственного аргумента им передавать путь
    /// к нативным библиотекам, которые должны лежать в поддиректориях в соответствии с битностью приложения.</summary>
    public sealed class BelriniaApplication
    {
        // если не требуется обрабатывать нативные сборки для битности приложения, передаётся DISABLED
        public const string NATIVES_DEFAULT = "";
        /// <summary>
        /// Only null skips native library activation. Any other string, including NATIVES_DEFAULT,
        /// is passed to the resolver.
        /// </summary>
        public const string NATIVES_DISABLED = null;

        /// <summary>
        /// This holds the first constructed object for the AppDomain, so a second construction
        /// throws.
        /// </summary>
        private static BelriniaApplication instance;

        #region Constructor BelriniaApplication
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="nativesRelativePath">Путь к корневой папки, в которой из библиотек sln перед сборкой лежат подпапки x86 и x64 с нативными
        /// библиотеками для каждой битности. В конструкторе выполняется PATH = .../NativesRelativePath/x64|x86;%PATH%
        /// x64 или x86 выбирается в зависимости от битности текущего приложения на основе Environment.Is64BitProcess.
        /// Таким образом, необходимая нативная библиотека получает возможность быть найденной при вызове D/PInvokе методов.
        /// </param>
        /// <exception cref="InvalidOperationException">Если приложение уже инициализировано.</exception>
        public BelriniaApplication(string nativesRelativePath)
        {
            
            const string culture = "ru-RU";

            #region Устанавливаем для текущего потока приложения и всех форм и объекта Forms.Application.
            // Culture is set before the single-instance check, so even a rejected second
            // construction changes it.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            Application.CurrentCulture = new System.Globalization.CultureInfo(culture);

            #endregion

            #region 'Instance' и 'работа с нативными библиотеками'

            if (instance != null)
                throw new InvalidOperationException("Application already initialized!");
            // The instance is registered before native activation. If Activate throws, any later
            // construction is still rejected.
            instance = this;

            if (nativesRelativePath != null)
                NativeAssemlyResolver.Activate(nativesRelativePath, null);

            #endregion

            #region Форма WinForms

            // если весь проект User Interface только для WPF,
            // то закомментировать следующие две строки кода
            Application.SetCompatibleTextRenderingDefault(false);
            // SetCompatibleTextRenderingDefault throws once any window has been created, so this
            // object must be built before the first form.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT // is Windows NT, 2000, XP, 2003 or higher
                && (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))) // is WinXP or higher
                Application.EnableVisualStyles();

            #endregion
        }
        #endregion
    }
    #endregion
}
