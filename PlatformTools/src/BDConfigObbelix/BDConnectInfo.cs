namespace BDConfigObbelix
{
    /// <summary>
    /// Параметры подключения к внешней БД.
    /// </summary>
    public class BDConnectInfo
    {
        public string BDName { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string LoginAdmin { get; set; }

        public string PasswordAdm { get; set; }
    }
}
