using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools.ext
{
  /// <summary>
  /// Ярлык с мигающим логотипом.
  /// </summary>
  public sealed class ActiveStatusLogo : IDisposable
  {
    #region Константы

    /// <summary>
    /// Задержка между тиками таймера.
    /// </summary>
    private const int TICK_INTERVAL = 20;

    /// <summary>
    /// Смещение за 1 тик таймера.
    /// </summary>
    private const int TICK_OFFSET = 4;
    /// <summary>
    /// Смещение за 1 тик таймера до появления на ярлыке.
    /// </summary>
    private const int TICK_OFFSET_LOGOED = 10;

    /// <summary>
    /// Сайт компании.
    /// </summary>
    private const string COMPANY_SITE = "http://vendor.example/";

    #endregion

    #region Поля

    /// <summary>
    /// Ярлык.
    /// </summary>
    private readonly ToolStripStatusLabel label;

    /// <summary>
    /// "Задняя точка" изображения с эффектом моргания.
    /// </summary>
    private Bitmap backBuffer;

    /// <summary>
    /// Относительная позиция для мигающего изображения.
    /// </summary>
    private int blinkOffset;

    /// <summary>
    /// Таймер для перерисовки состояния мигания.
    /// </summary>
    private Timer timer;

    #endregion

    #region Конструкторы

    /// <summary>
    /// Конструктор для регистрации на ярлык.
    /// </summary>
    public ActiveStatusLogo(ToolStripStatusLabel label)
    {
      // The label is required because every handler and Dispose use it without a null check.
      if (null == label) throw new ArgumentNullException("label");

      this.label = label;

      // Создаем и инициализируем объект таймера.
      timer = new Timer { Interval = TICK_INTERVAL };
      // A Windows Forms timer raises Tick on the UI thread, so Tick can change the label directly.
      timer.Tick += Tick;

      // Регистрируем обработчики событий.
      label.Text = string.Empty;
      // Clicks and hover are taken from the label for its whole lifetime, until Dispose detaches
      // them.
      label.Click += Click;
      // Only entering starts a sweep; leaving the label does not stop one already running.
      label.MouseEnter += MouseEnter;

      // Задаем начальное значение для смещения.
      blinkOffset = -ConfigShared.Resources.logo_blink.Width;
      // Обновляем изображение на кнопке.
      UpdateLogoImage();
    }

    #endregion

    #region Методы

    /// <summary>
    /// Освобождает ресурсы объекта кнопки с логотипом.
    /// </summary>
    public void Dispose()
    {
      // A null timer marks the object as already disposed, so a second call does nothing.
      if (null == timer) return;

      // Снимаем регистрацию на событие.
      label.Click -= Click;
      label.MouseEnter -= MouseEnter;

      // Unsubscribing before disposing keeps a queued tick from reaching Tick after the timer is
      // gone, where it would read a null backBuffer.
      timer.Tick -= Tick;

      // Освобождаем ресурсы таймера.
      timer.Dispose();
      // Clearing the field is what makes repeated Dispose calls return early.
      timer = null;

      if (null == backBuffer) return;
      // Освобождаем ресурс "заднего буфера".
      label.Image = null;
      backBuffer.Dispose();
      backBuffer = null;
    }

    /// <summary>
    /// Обновляет изображение логотипа на кнопке ярлыка статусной строки.
    /// </summary>
    private void UpdateLogoImage()
    {
      // The frame on the label now is freed once the next one has taken its place.
      var shown = backBuffer;
      // Начинаем с полной копии нормального бланка.
      backBuffer = new Bitmap(ConfigShared.Resources.logo);

      // "Накладываем" мигающее тело логотипа.
      using (var g = Graphics.FromImage(backBuffer))
        g.DrawImage(ConfigShared.Resources.logo_blink, new Point(blinkOffset, 0));
      
      // The label shows this bitmap until Dispose takes it off the label and frees it.
      label.Image = backBuffer;
      if (null != shown) shown.Dispose();
    }

    #endregion

    #region Обработчики событий

    /// <summary>
    /// "Курсор мыши въехал на потомок."
    /// </summary>
    private void MouseEnter(object sender, EventArgs e)
    {
      // "маячок" уже моргает.
      if (timer.Enabled) return;

      // Задаем начальное значение для смещения.
      blinkOffset = -ConfigShared.Resources.logo_blink.Width;
      // Запускаем мигание.
      timer.Enabled = true;
    }

    /// <summary>
    /// Обработчик события Tick таймера на перерисовку состояния мигания.
    /// </summary>
    private void Tick(object sender, EventArgs e)
    {
      // На старте мигания смещение быстрее.
      blinkOffset += blinkOffset < -2 ? TICK_OFFSET_LOGOED : TICK_OFFSET;

      // Хватит страдать.
      if (blinkOffset > backBuffer.Width) timer.Enabled = false;

      // Трахаем глаз сильнее.
      UpdateLogoImage();
    }

    /// <summary>
    /// Обработчик события <see cref="ToolStripItem.Click"/>.
    /// Переход по ссылке на официальный сайт компании-разработчика.
    /// </summary>
    private void Click(object sender, EventArgs e)
    {
      // On .NET Framework, Process.Start with a URL goes through the shell, which opens the
      // default browser.
      Process.Start(COMPANY_SITE);
    }

    #endregion
  }
}
