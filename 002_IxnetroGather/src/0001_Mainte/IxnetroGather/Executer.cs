/*
 * Gathers the files and folders named in a list file into one zip archive. The constructor records
 * the executable path and base directory, starts the shared LogSave logger and reads the -d=, -f=,
 * -s= and -o arguments into fields. execute then runs the steps in a fixed order: resolve and read
 * the list, settle the output zip path, create a time-stamped work folder under TEMP, copy each
 * entry into it under a drive-mirroring layout, write result.csv beside the zip, compress the work
 * folder and delete it. Each step reports to the console through fnPrintMsg and to the log, and a
 * step that returns false ends execute early.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace IxnetroGather
{

    /// <summary>
    /// The parsed arguments and the list of archive entries are instance state shared by the steps
    /// of execute. GetArg must fill them first, which the constructor does.
    /// </summary>
    public class Executer
    {
        /// <summary>
        /// Set in the constructor from LogSave.GetInstance, so every Executer writes through the
        /// same logger.
        /// </summary>
        private LogSave _logSave;

        /// <summary>種別</summary>
        public enum MsgType
        {
            /// <summary>情報</summary>
            Info = 0,

            /// <summary>警告</summary>
            Warning,

            /// <summary>エラー</summary>
            Error,
        };
        #region メンバー変数
        #region [アーカイブ情報]
        /// <summary>アーカイブ情報</summary>
        class ZipArchiveItem
        {
            ///<summary>処理結果</summary>
            public bool m_boResult = false;

            ///<summary>アーカイブ対象元</summary>
            public string m_srSrc = "";

            ///<summary>アーカイブ対象先</summary>
            public string m_srDst = "";
        }
        #endregion

        ///<summary>プロセスパス</summary>
        private string m_srProcPath = "";

        ///<summary>カレントパス</summary>
        private string m_srCurrentPath = "";

        ///<summary>入出力ファイルエンコード[UTF-8]</summary>
        private Encoding m_clEncoding = Encoding.UTF8;

        /// <summary>
        /// GetArg matches the first three prefixes with Contains and then drops that many leading
        /// characters. The -o flag must equal the whole argument.
        /// </summary>
        private string M_DPATH = "-d=";                             // ディレクトリ
        private string M_FNAME = "-f=";                             // ファイル名
        private string M_SPATH = "-s=";                             // リストファイル
        private string M_OMODE = "-o";                              // 上書きモード



        /// <summary>出力ファイル格納ディレクトリ</summary>
        private string m_stDir = "";

        /// <summary>作業ディレクトリ</summary>
        private string m_stWorkDir = "";

        /// <summary>ファイル</summary>
        private string m_stFile = "";

        /// <summary>リストファイル</summary>
        private string m_srZipList = "";

        /// <summary>上書きモード</summary>
        private bool m_bOverwrite = false;

        /// <summary>POSTOメッセージ停止溜め込みフラグ</summary>
        private bool m_boPause = false;

        /// <summary>収集ファイルリスト</summary>
        private List<string> _GatherFiletList = new List<string>();


        /// <summary>アーカイブ対象配列</summary>
        private List<ZipArchiveItem> m_lsZipArchive = new List<ZipArchiveItem>();
        #endregion



        #region メソッド
        /// <summary>コンストラクタ</summary>
        /// <param name="args">起動引数</param>
        public Executer(string[] args)
        {
            // fnCreateZipDefList builds the default list file from this path by changing its
            // extension to .lst.
            m_srProcPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // fnCreateZipDefDir uses this as the default output directory for the zip and for
            // result.csv.
            m_srCurrentPath = AppDomain.CurrentDomain.BaseDirectory;



            // The logger is set up before the arguments are parsed so that GetArg can log a
            // failure. The field initialisers for LOG_NAME and _LogLevel have already run at this
            // point.
            _logSave = LogSave.GetInstance();
            // Log files go under the relative path "./", hold at most 1000 lines each and accept
            // only the levels in _LogLevel.
            _logSave.Init(LOG_NAME, "./", _LogLevel, 1000);

            // The return value is not checked; a parsing error has already been printed and logged
            // inside GetArg.
            GetArg(args);
        }

        /// <summary>
        /// 起動引数をセットする
        /// </summary>
        /// <param name="args"></param>
        public int GetArg(string[] args)
        {

            try
            {

                if (args.Length != 0)
                {
                    // Unknown arguments are ignored, and a later argument of the same kind
                    // replaces the value from an earlier one.
                    for (int stCnt = 0; stCnt < args.Length; stCnt++)
                    {
                        string stArg = args[stCnt];
                        // The tests run in this order, so an argument that contains both "-d=" and
                        // "-f=" is treated as a directory.
                        if (stArg.Contains(M_DPATH))
                        {
                            // Everything after the first three characters is kept, so "-d=out"
                            // gives "out".
                            m_stDir = stArg.Substring(M_DPATH.Length); //対象格納ディレクトリ名取得
                        }
                        else if (stArg.Contains(M_FNAME))
                        {
                            m_stFile = stArg.Substring(M_FNAME.Length); //ファイル名取得
                            // For example, "-f=backup.zip" gives m_stFile "backup.zip" and
                            // m_stWorkDir "backup". fnCreateZipDir later replaces m_stWorkDir with
                            // a folder under TEMP before it is used.
                            m_stWorkDir = Path.GetFileNameWithoutExtension(m_stFile);     //作業フォルダを取得
                        }
                        else if (stArg.Contains(M_SPATH))
                        {
                            m_srZipList = stArg.Substring(M_SPATH.Length); //リストファイル名取得
                        }
                        else if (stArg == M_OMODE)
                        {
                            m_bOverwrite = true; //上書きモード設定
                        }
                    }
                }

                return 0;

            }
            catch (Exception ex)
            {
                fnPrintMsg(MsgType.Error, ex.Message);
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH, "ファイル名:" + GetFileName() +",Line:" + GetLine() + ",Try-catch,関数名:fnInitCam,メッセージ内容:" + ex.Message + "");
                // The constructor discards this result.
                return -1;
            }

        }

        /// <summary>メイン処理</summary>
        public void execute()
        {


            try
            {
                string srMsg = "";

                // An empty list path is replaced by the default .lst file next to the executable,
                // and a given path is made absolute. Either way the file must exist, or the
                // message is shown, logged and nothing else happens.
                if (fnJudgeZipList(ref m_srZipList, ref srMsg) == false)
                {
                    fnPrintMsg(MsgType.Error, srMsg);
                    _logSave.LogOutput(LogSave.ERR, LogSave.INFO, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + "," + srMsg + "");
                    return;
                }


                // Each usable line of the list is added to m_lsZipArchive. This step has no
                // failure result, so a read error surfaces as an exception in the catch below.
                fnExtractZipList(m_srZipList, ref m_lsZipArchive);

                // A list with only blank or comment lines leaves no entries, and the run stops
                // before any output path is chosen.
                if (m_lsZipArchive.Count == 0)
                {
                    srMsg  = "Error!! リストファイルがアーカイブ対象フォルダ・ファイルが設定されていません。 " + Environment.NewLine;
                    srMsg += "- list = " + m_srZipList + Environment.NewLine;
                    fnPrintMsg(MsgType.Error, srMsg);
                    _logSave.LogOutput(LogSave.ERR, LogSave.INFO, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + "," + srMsg + "");
                    return;
                }


                // The zip path is settled before any copying. An existing archive without -o
                // therefore stops the run before files are gathered, and with -o the old archive
                // is deleted here.
                if (fnJudgeZipFile(m_srZipList, ref m_stDir, ref m_stFile, ref srMsg) == false)
                {
                    fnPrintMsg(MsgType.Error, srMsg);
                    _logSave.LogOutput(LogSave.ERR, LogSave.INFO, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + "," + srMsg + "");
                    return;
                }


                // m_stWorkDir is passed by ref, and its value from -f= is replaced by the new TEMP
                // folder path.
                if (fnCreateZipDir(ref m_stWorkDir, ref srMsg) == false)
                {
                    fnPrintMsg(MsgType.Error, srMsg);
                    _logSave.LogOutput(LogSave.ERR, LogSave.INFO, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + "," + srMsg + "");
                    return;
                }


                if (fnCreateZipData(m_stWorkDir, ref m_lsZipArchive, ref srMsg) == false)
                {
                    fnPrintMsg(MsgType.Error, srMsg);
                    _logSave.LogOutput(LogSave.ERR, LogSave.INFO, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + "," + srMsg + "");
                    return;
                }


                // result.csv is written to the output directory m_stDir, not to the work folder,
                // so it is not part of the zip.
                fnSaveZipResult(m_stDir, m_lsZipArchive);


                // fnZip reads the work folder, so it must run before the folder is deleted below.
                // fnZip catches its own exceptions, so the deletion still runs if compression
                // throws.
                fnZip();


                // Read-only flags are cleared first, then the whole work tree is removed.
                FileOpe.fnDeleteDir(m_stWorkDir);


                // srMsg is empty here: fnIsValidPath cleared it and the later successful steps
                // leave it unset. This call therefore writes a blank line without pausing.
                fnPrintMsg(MsgType.Info, srMsg, false);


            }
            catch (Exception ex)
            {
                fnPrintMsg(MsgType.Error, ex.Message);
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH, "ファイル名:" + GetFileName() +",Line:" + GetLine() + ",Try-catch,関数名:fnInitCam,メッセージ内容:" + ex.Message + "");
            }

        }


        /// <summary>リストファイルの判断</summary>
        /// <param name="srList">リストファイル</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnJudgeZipList(ref string srList, ref string srMsg)
        {
            bool boResult = false;

            // An empty string means no -s= argument was given.
            if ("" == srList)
            {
                fnCreateZipDefList(ref srList);
            }
            else
            {
                // fnIsValidPath rewrites srList to its absolute form through ref, so m_srZipList
                // holds the full path afterwards.
                if (fnIsValidPath(ref srList, ref srMsg) == false)
                {
                    return false;
                }
            }

            if (File.Exists(srList))
            {
                boResult = true;
            }
            else
            {
                srMsg  = "Error!! リストファイルが存在しません。 " + Environment.NewLine;
                srMsg += "- list = " + srList + Environment.NewLine;
                boResult = false;
            }

            return boResult;
        }


        /// <summary>リストファイルの判断</summary>
        /// <param name="srList">リストファイル</param>
        private bool fnCreateZipDefList(ref string srList)
        {

            //実行ファイル名の拡張子を.lstにしたものをリストファイルとする

            srList = System.IO.Path.ChangeExtension(m_srProcPath, ".lst");

            // The caller ignores this result.
            return true;
        }



        /// <summary>パスの正当性チェック</summary>
        /// <param name="srPath">パス</param>
        /// <param name="srMsg">メッセージ</param>
        protected bool fnIsValidPath(ref string srPath, ref string srMsg)
        {
            // The message is cleared first so a success leaves no earlier text for the caller.
            srMsg = "";

            try
            {

                // GetFullPath resolves a relative path against the current directory and throws on
                // a malformed path. That throw is the only failure detected here; existence is not
                // tested.
                srPath = Path.GetFullPath(srPath);
                return true;
            }
            catch (Exception ex)
            {

                // srPath still holds the input unchanged, because the assignment above did not
                // complete.
                srMsg  = "Error!! 指定されたパスが無効です。" + Environment.NewLine;
                srMsg += "-path     = " + srPath + Environment.NewLine;
                srMsg += "-message  = " + ex.Message;
                return false;
            }
        }


        /// <summary>アーカイブ対象の抽出</summary>
        /// <param name="srList">リストファイルパス</param>
        /// <param name="lsArchive">アーカイブ対象配列</param>
        private void fnExtractZipList(string srList, ref List<ZipArchiveItem> lsArchive)
        {

            // The list is read as UTF-8. Entries are appended to the list passed in, so calling
            // this twice on the same list would add every entry twice.
            using (StreamReader sr = new StreamReader(srList, m_clEncoding))
            {
                string srLine = "";

                while ((srLine = sr.ReadLine()) != null)
                {

                    // Empty lines are dropped early; the second check below also short-circuits
                    // before Substring, which would throw on an empty string.
                    if ("" == srLine)
                    {
                        continue;
                    }

                    // For example, "  logs\app\  " becomes "logs\app". A line holding only a
                    // separator becomes empty and is skipped below.
                    srLine = srLine.Trim();
                    srLine = srLine.TrimEnd(Path.DirectorySeparatorChar);

                    // After trimming, a line whose first character is # is a comment.
                    if ("" == srLine || "#" == srLine.Substring(0, 1))
                    {
                        continue;
                    }

                    ZipArchiveItem clArchive = new ZipArchiveItem();
                    // Only the source is set here; the result and destination are filled in by
                    // fnCreateZipData.
                    clArchive.m_srSrc = srLine;

                    lsArchive.Add(clArchive);
                }
            }
        }


        /// <summary>ファイルの判断</summary>
        /// <param name="srList">リストファイル</param>
        /// <param name="srDir">出力ファイル格納ディレクトリ</param>
        /// <param name="srFile">出力ファイル</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnJudgeZipFile(string srList, ref string srDir, ref string srFile, ref string srMsg)
        {
            bool boResult = false;

            // With no -d=, the application base directory is used.
            if ("" == srDir)
            {
                fnCreateZipDefDir(ref srDir, ref srMsg);
            }

            // With no -f=, a time-stamped name is generated.
            if ("" == srFile)
            {
                fnCreateZipDefFile(ref srFile, ref srMsg);
            }

            // Path.Combine returns srFile unchanged when it is already rooted, so an absolute -f=
            // path ignores the directory.
            srFile = Path.Combine(srDir, srFile);


            // The combined path becomes absolute, and m_stFile keeps this form for fnZip.
            if (fnIsValidPath(ref srFile, ref srMsg) == false)
            {
                return false;
            }

            if (File.Exists(srFile))
            {
                // The existing archive is removed now because ZipFile.CreateFromDirectory fails
                // when the target file already exists.
                if (m_bOverwrite)
                {
                    FileOpe.fnDeleteFile(srFile);
                    boResult = true;
                }
                else
                {
                    srMsg  = "Error!! 既にアーカイブファイルが存在します。 " + Environment.NewLine;
                    srMsg += "- file = " + srFile + Environment.NewLine;
                    boResult = false;
                }
            }
            else
            {
                boResult = true;
            }

            return boResult;
        }


        /// <summary>ファイル格納ディレクトリの作成</summary>
        /// <param name="srDir">出力ファイル格納ディレクトリ</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnCreateZipDefDir(ref string srDir, ref string srMsg)
        {

            //起動しているディレクトリを返す
            srDir = m_srCurrentPath;

            // This always returns true and leaves srMsg untouched.
            return true;
        }


        /// <summary>zip名の作成</summary>
        /// <param name="srFile">出力ファイル</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnCreateZipDefFile(ref string srFile, ref string srMsg)
        {
            DateTime time = DateTime.Now;

            // The name is the local time formatted as yyyyMMddHHmmss followed by _GATHER.
            srFile = time.ToString("yyyyMMddHHmmss") + "_GATHER";
            // The name has no dot, so ChangeExtension appends .zip, giving
            // yyyyMMddHHmmss_GATHER.zip.
            srFile = System.IO.Path.ChangeExtension(srFile, ".zip");
            return true;
        }


        /// <summary>一時格納ディレクトリの作成</summary>
        /// <param name="srWorkDir">一時格納ディレクトリ</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnCreateZipDir(ref string srWorkDir, ref string srMsg)
        {

            srWorkDir = "";


            string srTemp = Environment.GetEnvironmentVariable("TEMP");
            // GetEnvironmentVariable returns null when TEMP is unset, and that is the only failure
            // this method reports.
            if (srTemp == null)
            {
                srMsg = "Error!! 環境変数[TEMP]が登録されていません";
                return false;
            }

            DateTime time = DateTime.Now;
            // The folder is named archive_ followed by a timestamp with seconds resolution.
            srWorkDir = Path.Combine(srTemp, "archive_" + time.ToString("yyyyMMddHHmmss"));


            // CreateDirectory also creates any missing parent folders and does nothing if the
            // folder already exists.
            Directory.CreateDirectory(srWorkDir);


            return true;
        }


        /// <summary>zip元データの作成</summary>
        /// <param name="srWork">一時ディレクトリ</param>
        /// <param name="lsArchive">アーカイブ対象配列</param>
        /// <param name="srMsg">メッセージ格納配列</param>
        private bool fnCreateZipData(string srWork, ref List<ZipArchiveItem> lsArchive, ref string srMsg)
        {

            _logSave.LogOutput(LogSave.INF, LogSave.Function_StartEnd, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",zipに含めるファイル収集を開始します。");
            fnPrintMsg(MsgType.Info, "zipに含めるファイル収集を開始します。", false);
            // Each entry is classified, then copied or marked as not found. Copy exceptions are
            // not caught here and reach the catch in execute.
            for (int stCnt = 0; stCnt < lsArchive.Count; stCnt++)
            {
                string srPath = "";
                string srPattern = "";
                FileOpe.PathType enType = FileOpe.PathType.None;

                fnGetPathType(lsArchive[stCnt].m_srSrc, ref enType, ref srPath, ref srPattern);
                // An unresolvable entry stays in the list, marked as a failure, so result.csv
                // still reports it.
                if (enType == FileOpe.PathType.None)
                {

                    _logSave.LogOutput(LogSave.INF, LogSave.Function_StartEnd, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",収集対象ファイルがないため、除外します。" + lsArchive[stCnt].m_srSrc + "");
                    fnPrintMsg(MsgType.Warning, "収集対象ファイルがないため、除外します。" + lsArchive[stCnt].m_srSrc, false);
                    lsArchive[stCnt].m_srDst = "(not found path)";
                    lsArchive[stCnt].m_boResult = false;
                    continue;
                }
                // The colon is removed and leading separators are trimmed so the absolute path can
                // sit under the work folder. For example, "C:\logs\a.txt" becomes "C\logs\a.txt",
                // and the file is copied to the work folder plus \C\logs\a.txt.
                lsArchive[stCnt].m_srDst = srPath.Replace(":", "").TrimStart(Path.DirectorySeparatorChar);

                //対象ファイルをzip元データディレクトリに移動
                string srDir = Path.Combine(srWork, lsArchive[stCnt].m_srDst);

                fnPrintMsg(MsgType.Info, "ファイルを収集します。" + lsArchive[stCnt].m_srSrc, false);

                // For a file, srDir is the target file path. For a directory, the tree is copied
                // with srPattern applied in every subfolder.
                switch (enType)
                {
                    case FileOpe.PathType.File:
                        FileOpe.fnCopyFile(srPath, srDir);
                        lsArchive[stCnt].m_boResult = true;
                        break;
                    case FileOpe.PathType.Directory:
                        FileOpe.fnCopyDir(srPath, srDir, srPattern);
                        lsArchive[stCnt].m_boResult = true;
                        break;
                    default:
                        lsArchive[stCnt].m_srDst = "(unknown path type=" + enType.ToString("D") + ")";
                        lsArchive[stCnt].m_boResult = true;
                        break;
                }

                _logSave.LogOutput(LogSave.INF, LogSave.Function_StartEnd, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",ファイルを収集しました。" + ",[" + srPath + "]");
            }
            fnPrintMsg(MsgType.Info, "zipに含めるファイル収集が完了しました。", false);
            _logSave.LogOutput(LogSave.INF, LogSave.Function_StartEnd, "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",zipに含めるファイル収集が完了しました。");
            // This returns true whatever happened to individual entries; each entry's outcome is
            // in m_boResult.
            return true;
        }



        /// <summary>パスの種類を取得</summary>
        /// <param name="srTarget">対象パス</param>
        /// <param name="enType">パスの種類</param>
        /// <param name="srPath">copy元パス</param>
        /// <param name="srPattern">copyファイル繰り返し条件</param>
        protected void fnGetPathType(string srTarget, ref FileOpe.PathType enType, ref string srPath, ref string srPattern)
        {
            try
            {

                // The input is copied so that the ref normalisation below does not change the
                // caller's string.
                string srInput = srTarget;
                string srMsg = "";


                // A path that GetFullPath rejects is dropped unless it contains *. A wildcard path
                // that fails normalisation continues with its original text.
                if ((fnIsValidPath(ref srInput, ref srMsg) == false) &&
                    (srInput.IndexOf('*') < 0))
                {
                    enType = FileOpe.PathType.None;
                    srPath = "";
                    srPattern = "";
                    return;
                }


                if (Directory.Exists(srInput))
                {
                    enType = FileOpe.PathType.Directory;
                    srPath = srInput;
                    // A plain folder copies every file, with "*.*" passed to GetFiles.
                    srPattern = "*.*";
                    return;
                }

                if (File.Exists(srInput))
                {
                    enType = FileOpe.PathType.File;
                    srPath = srInput;
                    srPattern = "";
                    return;
                }


                // For a path that is neither an existing folder nor an existing file, the last
                // segment is tried as a file pattern. For example, "logs\*.txt" gives srPath
                // "logs" and srPattern "*.txt".
                string srDir = System.IO.Path.GetDirectoryName(srInput);
                string srFile = System.IO.Path.GetFileName(srInput);


                if (Directory.Exists(srDir) && srFile.IndexOf('*') >= 0)
                {
                    enType = FileOpe.PathType.Directory;
                    srPath = srDir;
                    srPattern = srFile;
                    return;
                }


                enType = FileOpe.PathType.None;
                srPath = "";
                srPattern = "";



            }
            catch (Exception)
            {
                // Any exception, such as one from GetDirectoryName on a bad path, is treated as
                // not found.
                enType = FileOpe.PathType.None;
                srPath = "";
                srPattern = "";
            }
        }



        /// <summary>zip処理結果の保存</summary>
        /// <param name="srWork">格納ディレクトリ</param>
        /// <param name="clArchive">アーカイブ対象配列</param>
        private void fnSaveZipResult(string srWork, List<ZipArchiveItem> clArchive)
        {

            // The file is opened in append mode, so each run adds its own header line followed by
            // one line per entry.
            using (StreamWriter sw = new StreamWriter(Path.Combine(srWork, "result.csv"), true, m_clEncoding))
            {

                string stLine = "";
                //1行目はタイトル行なので、それを追加
                stLine = "SourcePath" + "," + "Result" + "," + "DestinationPath";
                //一行目を書き込む
                sw.WriteLine(stLine);

                for (int stCnt = 0; stCnt < clArchive.Count; stCnt++)
                {
                    stLine = "";
                    stLine += clArchive[stCnt].m_srSrc + ",";
                    // Each row is source, then success or failure, then destination, joined with
                    // commas.
                    stLine += clArchive[stCnt].m_boResult ? "success" + "," : "failure" + ",";
                    stLine += clArchive[stCnt].m_srDst;

                    sw.WriteLine(stLine);

                }
            }
        }



        /// <summary>zip</summary>
        private void fnZip()
        {
            try
            {
                fnPrintMsg(MsgType.Info, "zip作成を開始します。完了までお待ちください。", false);
                fnPrintMsg(MsgType.Info, "- list          ... " + m_srZipList, false);
                fnPrintMsg(MsgType.Info, "- file          ... " + m_stFile, false);
                fnPrintMsg(MsgType.Info, "- directory     ... " + m_stWorkDir, false);

                // The contents of the work folder, without the folder itself as an entry, are
                // compressed into m_stFile.
                ZipFile.CreateFromDirectory(m_stWorkDir, m_stFile);

                fnPrintMsg(MsgType.Info, "zip作成が完了しました", false);
            }
            catch (Exception ex)
            {
                // A failure is only printed, with no pause; it is not logged, and execute carries
                // on.
                fnPrintMsg(MsgType.Error, ex.Message, false);
            }
        }


        /// <summary>メッセージ出力</summary>
        /// <param name="enType">メッセージ種類</param>
        /// <param name="srMsg">メッセージ</param>
        /// <param name="boWait">停止有無</param>
        protected void fnPrintMsg(MsgType enType, string srMsg, bool boWait = true)
        {
            // Warnings use yellow on dark gray and errors use red on dark blue. Info keeps the
            // current colours.
            switch (enType)
            {
                case MsgType.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.BackgroundColor = ConsoleColor.DarkGray;
                    break;
                case MsgType.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.BackgroundColor = ConsoleColor.DarkBlue;
                    break;
                default:
                    break;
            }

            Console.WriteLine(srMsg);
            // The colours are reset after each message so later console output is unaffected.
            Console.ResetColor();

            // A pause happens only when both boWait and m_boPause are true. Many calls pass false
            // to skip it.
            if (boWait == false)
            {
                return;
            }

            if (m_boPause == false)
            {
                return;
            }

            Console.Write("press any key ... ");
            Console.ReadLine();
        }

        /// <summary>
        ///  現在行番号の取得
        /// </summary>
        /// <param name="line"></param>
        /// <returns>現在行番号</returns>
        public UInt16 GetLine([CallerLineNumber] int line = 0)
        {
            // This works the same as CommonFunc.GetLine: a line above 65535 gives 0.
            UInt16 iResult = 0;

            if (UInt16.TryParse(line.ToString(), out iResult) != true)
            {
                iResult = 0;
            }
            return iResult;
        }

        /// <summary>
        ///  ファイル名取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns>ファイル名</returns>
        public string GetFileName([CallerFilePath] string path = "")
        {
            // CallerFilePath supplies the full source path of the caller, and only its last
            // segment is returned.
            return Path.GetFileName(path);
        }

        #endregion
        #region Log

        #region メンバー変数


        /// <summary>
        ///  ログ名
        /// </summary>
        private string LOG_NAME = "IxnetroGather";

        /// <summary>
        ///  ログ制御
        /// </summary>
        private UInt16 _LogLevel = LogSave.INF | LogSave.CRT | LogSave.ERR;

        #endregion





        #endregion


    }
}
