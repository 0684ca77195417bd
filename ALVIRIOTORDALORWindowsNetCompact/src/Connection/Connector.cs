namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection
{
    /// <summary>
    /// 接続
    /// </summary>
    public interface Connector
    {
        /// <summary>
        /// 接続を確立する
        /// </summary>
        /// <returns>通信</returns>
        Controller connect();
    }
}
