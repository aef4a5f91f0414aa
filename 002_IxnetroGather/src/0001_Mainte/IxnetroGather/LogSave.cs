/*
 * Writes log lines to daily text files through one shared instance. Init sets the name, folder,
 * level mask and maximum lines per file. LogOutput then drops calls made before Init or at a level
 * outside the mask, and under a lock it picks the file: name_yyyyMMdd.log, or name_yyyyMMdd(n).log
 * once the base file is full. WriteLog appends one comma-separated line and counts it toward
 * rotation.
 */
using System;
using System.IO;
using System.Text;

namespace IxnetroGather
{
    /// <summary> ログ出力クラス</summary>
    public sealed class LogSave
    {

        #region 定数定義
        //--------------------
        //---   定数定義   ---
        //--------------------
        //ログ出力レベル
        public const ushort INF = 0x0001;   ///<情報
        /// <summary>
        /// Each level is a separate bit so that levels can be OR-ed into a filter mask.
        /// </summary>
        public const ushort CRT = 0x0002;   ///<重要
        public const ushort ERR = 0x0004;   ///<エラー
        public const ushort DBG1 = 0x0008;  ///<デバック１
        public const ushort DBG2 = 0x0010;  ///<デバック２

        //エラーコード
        /// <summary>
        /// 各ログに番号を付けるのではなく、ログに内容を付けるように変更
        /// </summary>
        /// プログラム起動
        public static readonly uint EXE_START = 0x0000;
        ///プログラム終了
        public static readonly uint EXE_STOP = 0x0001;
        ///プログラム起動
        public static readonly uint RTOS_START = 0x1000;
        ///プログラム終了
        public static readonly uint RTOS_STOP = 0x1001;

        // **********
        // ログ関連
        // **********
        /// API実行EEROR
        public static readonly uint API_Err = 0x1000;
        /// 起動引数
        public static readonly uint StartupArg = 0x2000;
        /// XMLファイル
        public static readonly uint XMLFile = 0x4000;
        /// try-catch
        public static readonly uint TryCatch_Err = 0x5000;
        /// パラメータ
        public static readonly uint PARAMETER_Err = 0x6000;

        /// 情報
        public static readonly uint INFO = 0x9000;
        /// 入力パラメータ
        public static readonly uint IN_PARAMETER = 0x1000;
        /// 出力パラメータ
        public static readonly uint OUT_PARAMETER = 0x2000;
        /// 関数開始・終了
        public static readonly uint Function_StartEnd = 0x3000;
        #endregion

        #region メンバ変数
        // ===========================
        // メンバ変数
        // ===========================
        private static LogSave logsave = new LogSave();
        /// <summary> ログファイル名 </summary>
        private string szlogname;
        /// <summary> 出力先のパス名 </summary>
        private string szlogdestpath;
        /// <summary> ログ出力レベル </summary>
        private ushort uilevelfilter;
        /// <summary> 1ファイル当たりの行数 </summary>
        private ushort uirecord;
        /// <summary> 出力済み行数 </summary>
        private ushort uiLineCount;
        /// <summary> ファイルが被る回数 </summary>
        private ushort uiSameFileCount;
        /// <summary> 初期化完了フラグ </summary>
        private bool boInitComp;
        /// <summary> 現在ログ出力中か</summary>
        private bool boWriteNow;
        /// <summary> 出力ファイル名 </summary>
        private string szLogFileName;
        /// <summary> 出力ファイルパス名 </summary>
        private string szLogFilePath;
        /// <summary> ロック </summary>
        private object Lock = new object();
        #endregion

        // **********************************************
        // メソッド
        // **********************************************
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private LogSave()
        {

        }
        #endregion

        #region メソッド

        /// <summary>インスタンス処理</summary>
        /// <returns>インスタンス</returns>
        public static LogSave GetInstance()
        {
            // The instance is created by the static field initialiser. The private constructor
            // prevents any other instance.
            return logsave;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="szLogName">
        /// Logファイル名
        /// </param>
        /// <param name="szLogDestPath">
        /// Logファイルを出力するパス
        /// </param>
        /// <param name="uiLevelFilter">
        /// ログ出力レベルのマスク
        /// </param>
        /// <param name="uiRecord">
        /// ログを書き込む範囲
        /// </param>
        public bool Init(string szLogName, string szLogDestPath, UInt16 uiLevelFilter, UInt16 uiRecord)
        {
            // Setting boInitComp last makes LogOutput accept messages. uiLineCount is cleared, and
            // boWriteNow is set to false so the first message picks its file again.
            try
            {
                // ログファイル名の設定
                szlogname = szLogName;
                // 出力先のパス名の設定
                szlogdestpath = szLogDestPath;
                // ログ出力レベルのマスク設定
                uilevelfilter = uiLevelFilter;
                // 1ファイル当たりのレコード数
                uirecord = uiRecord;
                // 出力済み行数の初期化
                uiLineCount = 0;
                // ログが出力中かどうか
                boWriteNow = false;
                // 初期化完了フラグ
                boInitComp = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ログ出力レベル再設定
        /// </summary>
        /// <param name="uiLevelFilter">
        /// 設定するログ出力レベルのマスク
        /// </param>
        public bool ResetLevelFilter(UInt16 uiLevelFilter)
        {
            try
            {
                uilevelfilter = uiLevelFilter;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ログ出力処理
        /// </summary>
        /// <param name="uiLevel">
        /// ログレベル
        /// INF（軽微なエラー）1
        /// CRT（処理を中断するエラー) 2
        /// ERR（致命的なエラー）    4
        /// </param>
        /// <param name="ulErrCode">
        /// エラーコード
        /// </param>
        /// <param name="szMsg">
        /// メッセージ
        /// </param>
        public int LogOutput(UInt16 uiLevel, uint ulErrCode, string szMsg)
        {
            try
            {
                // The lock covers the checks, the file choice and the write, so concurrent callers
                // cannot interleave or miscount lines.
                lock (Lock)
                {
                    // 初期化完了フラグの判断
                    if (!(boInitComp))
                    {
                        // Return codes: 1 means not initialised, 2 means the level was filtered
                        // out, 0 means the line was written, and 3 means an exception occurred. A
                        // failed WriteLog still returns 0.
                        return 1;
                    }
                    // ログ出力レベルをチェック
                    if ((uilevelfilter & uiLevel) == 0)
                    {
                        // A level is written if any of its bits is in the mask. With mask 0x0007,
                        // INF (0x0001) is written and DBG1 (0x0008) gives 0 and returns 2.
                        return 2;
                    }
                    /// 出力済み行数の判断
                    if (uiLineCount >= uirecord)
                    {
                        // When the current file reaches uirecord lines, the file choice below runs
                        // again.
                        boWriteNow = false;
                    }

                    // ログ出力に手がついていない場合
                    if (!(boWriteNow))
                    {
                        /// 出力済み行数の初期化
                        uiLineCount = 0;
                        // The date in the file name comes from this moment, so the name changes
                        // only when the file choice runs again.
                        DateTime time = DateTime.Now;

                        // 出力先フォルダの存在確認
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(szlogdestpath);
                        // The destination folder is created if it is missing.
                        if (!(di.Exists))
                        {
                            // フォルダが存在しない場合、新しく作成します
                            di.Create();
                        }

                        // Logファイル名の作成
                        szLogFileName = szlogname + "_"
                            + time.ToString("yyyyMMdd") + ".log";

                        // Logファイルパス名の作成
                        szLogFilePath = Path.Combine(szlogdestpath, szLogFileName);

                        // Logファイルの存在確認
                        if (!(File.Exists(szLogFilePath)))
                        {
                            // 同一ファイル名の場合の変数を初期化しておく
                            uiSameFileCount = 0;

                            // ファイルが存在していない場合
                            // 新しく作成します
                            File.Create(szLogFilePath).Close();
                        }
                        else// ファイルが存在する場合
                        {
                            // ログファイルを開く
                            // リークしないようにtry-finallyにはしません
                            // usingを使います
                            using (StreamReader sr = File.OpenText(szLogFilePath))
                            {
                                // ファイルの中身から、最終行を取得
                                while (sr.ReadLine() != null)
                                {
                                    // The existing lines are counted so the file is only appended
                                    // to until the total reaches uirecord. For example, a file
                                    // that already holds 400 lines with a limit of 1000 takes 600
                                    // more.
                                    uiLineCount++;
                                }
                                // 出力済み行数をチェック
                                if (uiLineCount >= uirecord)
                                {
                                    // 出力済み行数初期化
                                    uiLineCount = 0;
                                    // ファイルが被る場合のカウンタを足しておく
                                    uiSameFileCount++;

                                    // Logファイル名の作成
                                    szLogFileName = szlogname + "_"
                                                    + time.ToString("yyyyMMdd")
                                                    + "(" + uiSameFileCount + ").log";

                                    // ログファイルのパスを最新のものに
                                    szLogFilePath = Path.Combine(szlogdestpath, szLogFileName);
                                }

                            }

                        }
                        // Later calls reuse szLogFilePath until the line count reaches uirecord
                        // again.
                        boWriteNow = true;
                    }
                    // ログファイルを出力する
                    WriteLog(szLogFilePath, uiLevel, ulErrCode, szMsg);
                }
                return 0;
            }
            catch
            {
                return 3;
            }
        }

        ///--------------------
        /// <summary>
        /// Logファイル出力
        /// </summary>
        /// <param name="LogFilePath">
        /// Logファイルパス
        /// </param>
        /// <param name="uiLevel">
        /// ログレベル
        /// </param>
        /// <param name="ulErrCode">
        /// エラーコード
        /// </param>
        /// <param name="cMsg">
        /// ログメッセージ
        /// </param> 
        private bool WriteLog(string LogFilePath,
                              UInt16 uiLevel, uint ulErrCode, string cMsg)
        {
            try
            {
                DateTime time = DateTime.Now;
                string LogLevelStr; // ログレベル変換文字列

                // Only a single-bit level gets a name. A combined value such as 0x0005 gets an
                // empty level field.
                switch (uiLevel)
                {
                    case INF:
                        LogLevelStr = "INF";
                        break;
                    case CRT:
                        LogLevelStr = "CRT";
                        break;
                    case ERR:
                        LogLevelStr = "ERR";
                        break;
                    case DBG1:
                        LogLevelStr = "DBG1";
                        break;
                    case DBG2:
                        LogLevelStr = "DBG2";
                        break;
                    default:
                        LogLevelStr = "";
                        break;
                }

                // ファイルパスを指定し、Logを書き込むように
                using (StreamWriter sw = new StreamWriter(LogFilePath, true, System.Text.Encoding.GetEncoding("UTF-8")))
                {
                    // The line holds the local time, the level name, the code as at least four
                    // lowercase hex digits, and the message. For example, code 0x9000 prints as
                    // 0x9000, and 0x00010000 prints as 0x10000.
                    String msg = String.Format("{0},{1},0x{2:x4},{3}", time, LogLevelStr, ulErrCode, cMsg);
                    sw.WriteLine(msg);
                    // ログに書き込んだ行数カウントアップ
                    uiLineCount++;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        #endregion

    }// End of class LogSave

}// End of Namespace IxnetroGather
