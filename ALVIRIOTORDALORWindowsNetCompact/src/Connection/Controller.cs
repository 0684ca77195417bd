using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection
{
    /// <summary>
    /// 通信
    /// </summary>
    public interface Controller
    {
        /// <summary>
        /// Establishment of communication status.
        /// </summary>
        /// <return>true     : connected</return>
        /// <return>false    : not connected</return>
        bool isConnected();

		/// <summary>
		/// 通信電文データ書き込み
		/// </summary>
		/// <param name="data">送信データ配列</param>
		/// <param name="stopIfResetting">プリンターがリセット中の場合に送信を停止するか否か</param>
		void write(byte[] data, bool stopIfResetting);

        /// <summary>
        /// 通信電文データ読み込み
        /// </summary>
        /// <param name="buffer">受信データ配列</param>
        /// <return>受信バイト数</return>
        int read(byte[] buffer);


        /// <summary>
        /// 通信を閉じる
        /// </summary>
        void close();

		/// <summary>
		/// 束縛を解除し、ポートのリセットを行う
		/// (モデルによっては特定の端子を操作)
		/// </summary>
		void reset();

		/// <summary>
		/// ポートを再接続する
		/// </summary>
		/// <returns>true:再接続に成功またはその必要が無い場合</returns>
		bool reconnect();

        /// <summary>
        /// リセットフラグを設定
        /// </summary>
        /// <param name="b">リセットフラグ</param>
        void setResetFlag(bool b);

        /// <summary>
        /// 送信に対するタイムアウトを設定する
        /// </summary>
        /// <param name="timeout">タイムアウト（単位：msec）：-1でinfinit.</param>
        void setWriteTimeout(int timeout);

        /// <summary>
        /// レスポンスに対するタイムアウトを設定
        /// </summary>
        /// <param name="timeout">タイムアウト（単位：msec）：-1でinfinit.</param>
        void setResponseTimeout(int timeout);

		/// <summary>
		/// 1回に送信するデータサイズを取得する
		/// </summary>
		/// <returns>1回に送信するデータサイズ</returns>
		int getWriteBufferSize();

        /// <summary>
        /// プリンターの製品モデル名取得
        /// </summary>
        /// <returns>プリンターの製品モデル名</returns>
        PrinterModel getPrinterModel();

        /// <summary>
        /// 接続先のアドレスを取得する
        /// </summary>
        /// <returns>接続先のアドレス</returns>
        String getAddress();
    }
}
