namespace Obbelix.Software.DeviceAdjuster.Model
{
    /// <summary>
    /// Способ подключения к линии связи; имена значений хранятся в файле настроек.
    /// </summary>
    internal enum LinkKind
    {
        /// <summary>
        /// COM-порт.
        /// </summary>
        ComPort,

        /// <summary>
        /// TCP-клиент.
        /// </summary>
        TcpClient
    }
}
