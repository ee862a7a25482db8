namespace PlatformTools.Wpf.Controls
{
    /// <summary>
    /// Перечисление, задающее режим сортировки.
    /// </summary>
    public enum SortMode
    {
        /// <summary>
        /// Нет.
        /// </summary>
        None,

        /// <summary>
        /// По возрастанию.
        /// </summary>
        Ascending,

        /// <summary>
        /// По убыванию.
        /// </summary>
        Descending
    }
}
