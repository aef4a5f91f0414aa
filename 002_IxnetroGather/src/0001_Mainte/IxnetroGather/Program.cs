/*
 * Program.Main builds an Executer from the command-line arguments, which parses them and starts
 * logging, and then runs the whole gather. CDefine holds shared result codes; ERR_TRY_CATCH is the
 * log code Executer uses for caught exceptions.
 */
namespace IxnetroGather
{
    // ------------------------
    // 共通ヘッダ定義
    // ------------------------
    class Program
    {
        static void Main(string[] args)
        {
            Executer executer = new Executer(args);
            // Executer reports failures itself, so Main always ends normally.
            executer.execute();
        }
    }
    /// <summary>共通定義</summary>
    public static class CDefine
    {
        /// <summary>処理結果</summary>
        #region [処理結果]
        /// <summary>正常終了</summary>
        public const uint SUCCESS = 0;

        /// <summary>エラー（致命的なエラー）</summary>
        public const uint ERR_FATAL_ERROR = 0xFFFFFFFF;
        #endregion

        #region [0x00010000-0x0001FFFF：ログ出力]
        /// <summary>0x00010000：例外発生(TRY CATCH文)</summary>
        public const uint ERR_TRY_CATCH = 0x00010000;
        #endregion
    }
}
