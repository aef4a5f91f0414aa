/*
 * Runs the service side of a file-gather tool on the RTedge framework. One shared EdgeService
 * instance initializes the edge library in Startup, binds SERVICE.<name>.* tags through MntTagCls
 * objects, reads its settings from those tags, loads a list of target entries from a text file,
 * and then starts a cyclic gather loop and a live-counter timer. Actual gathering is delegated to
 * Gather.Execute through fnGatherOn, which is reached from the semaphore-driven loop in
 * ThreadGatherService, from the maintenance gather message and from tag-trigger messages decoded
 * in fnTagTriggerOn. MsgHandler also maps framework messages to start, pause and cleanup.
 * InitState gates the work: gather and tag-trigger messages are ignored until Startup reaches the
 * init-end state, and a start message that arrives during Startup is remembered and applied at its
 * end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace EgMGather
{

    //===================================================================
    //
    //===================================================================
    public class EdgeService
    {
        private MainWindow _Main;                   // MainForm オブジェクト
        /// <summary>
        /// Created in Startup after EGAPI exists; fnGatherOn uses it for every gather run, so
        /// fnGatherOn must not run before Startup has reached that point.
        /// </summary>
        private Gather gather;

        //
        // 定数/Reflesh等
        //
        private static EdgeService service = new EdgeService();
        /// <summary>
        /// Created in Startup; every MntTagCls Value assignment writes through this instance via
        /// the static singleton, so no tag value may be set before Startup assigns it.
        /// </summary>
        public RTedge.edge_API EGAPI = null;        // エッジライブラリクラス
        public ServiceLiveIndicatorTimer ServiceIndLiveTimer = null;        // host稼動確認用
        /// <summary>
        /// Moved only through SetInitStatus using CDefine constants; CheckInitEnd and CheckInitRun
        /// compare against it to decide whether messages may act.
        /// </summary>
        public byte InitState = 0;                  // 初期化ステータス 0:未設定 1:init中 2:init正常終了中 3:init正常終了

        //
        // スレッド情報
        //
        private IO_TRDINFO ThreadInfo_Gather = null;        // タグトリガ待ち用専用スレッド

        //
        // > サービス 汎用タグ
        //
        // サービス名
        public string ServiceRealName = "";

        // サービス制御用タグ
        public MntTagCls ServiceIndRun = null;     // サービス稼動スイッチ（手動の場合本プログラムで設定、自動（アドオン使用）の場合、開始時アドオン関数内にてこのタグを１に設定すること
        public MntTagCls ServiceIndStatus = null;     // サービス状態（0正常中,1高負荷通知中,11制限付き運転中（データ喪失可能性あり）,12発電抑制措置中）
        public MntTagCls ServiceIndError = null;     // サービス異常（ErrorID が０以外で１）
        public MntTagCls ServiceIndLive = null;     // サービス稼動確認用カウンタ（サービス稼動確認Indicator)
        // サービNVRAM
        public MntTagCls Cycle = null;     // 定周期発行周期
        //
        // サービス 個別タグ
        public MntTagCls AutoRun = null;     // サービス自動起動セット
        //

        //
        // > システム規定の汎用タグ
        //

        // サービス トリガ汎用フラグ
        public MntTagCls Error = null;     // サービス異常応答      EDGESYTEM

        // サービスエラー情報
        public MntTagCls ErrorID = null;     // エラー発生場所 上位1BYTE:サービス識別子 下位3BYTE:発生場所コード
        /// <summary>
        /// ExecuteCnt grows once per fnGatherOn run from any source, while ThreadCnt is set only by
        /// the cyclic loop, so the two differ when messages also trigger gathers.
        /// </summary>
        public MntTagCls ExecuteCnt = null;     // 実行回数
        public MntTagCls ThreadCnt = null;     // スレッド回数
        public MntTagCls Gather_FolerPath = null;     // 収集対象フォルダパス
        public MntTagCls Gather_ListPath = null;     // 収集対象ファイル一覧パス
        public MntTagCls SkipFirstFlag = null;     // ファイル収集实行サイクル初回のみ、処理をスキップする

        // 収集対象ファイルリスト
        public List<String> GatherFileList = new List<string>();

        /// <summary>
        /// Holds what the cyclic gather loop shares with its creator: the semaphore that paces each
        /// cycle, the token source checked after each wait, and the count of cycles that actually
        /// gathered.
        /// </summary>
        public class IO_TRDINFO
        {
            // 入力トリガ
            public SemaphoreSlim hTrigSem;              // トリガ受信イベント
                                                        // スレッド制御
            public CancellationTokenSource threadCTS;     // キャンセルトークン
                                                          //　送信回数
            public uint uiOpeCnt;                       // 送信回数
        }

        // 内部管理用タグ構造
        public class MntTagCls
        {
            /// <summary>
            /// Each MntTagCls mirrors one edge tag: the value is kept in memory and every
            /// assignment through Value is also written to the tag named here, converted to the
            /// type given by Type.
            /// </summary>
            public string TagName = "";                             // タグ名
            public RTedge.EGDEFINE.egTagDataType Type;              // タグデータタイプ
            private object _Value = new object();                   // タグ用値

            // コンストラクタ
            public MntTagCls(string _name, RTedge.EGDEFINE.egTagDataType _Type)
            {
                this.TagName = _name;
                this.Type = _Type;
                this.InitValue();
            }

            // プロパティ Value
            public object Value
            {
                get
                {
                    // 実際にこのプロパティを参照する時に呼び出される
                    return _Value;
                }
                // The setter unboxes, so the assigned object must already be the exact boxed type;
                // for example assigning an int 0 to a UINT32 tag throws InvalidCastException,
                // which is why callers write 0u or (uint)0. A Type not listed in the switch stores
                // and writes nothing.
                set
                {
                    // 実際にこのプロパティに代入する場合に呼び出される
                    switch (this.Type)
                    {
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32:
                            _Value = (uint)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT64:
                            _Value = (ulong)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_SINGLE:
                            _Value = (float)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL:
                            _Value = (bool)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT8:
                            _Value = (sbyte)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8:
                            _Value = (byte)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT16:
                            _Value = (short)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT16:
                            _Value = (ushort)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT32:
                            _Value = (int)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT64:
                            _Value = (long)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_DOUBLE:
                            _Value = (double)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                        case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING:
                            _Value = (string)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                    }
                }
            }

            /// <summary>
            /// Stores a typed zero, or an empty string, in memory only; unlike the setter it never
            /// calls EgTagWrite, so a tag can be constructed without touching the edge library, and
            /// the first getter read returns a value of the right boxed type.
            /// </summary>
            private void InitValue()
            {
                // 初期化前記憶領域にタグ値を確保
                switch (this.Type)
                {
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32:
                        _Value = (UInt32)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT64:
                        _Value = (UInt64)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_SINGLE:
                        _Value = (float)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL:
                        _Value = false;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT8:
                        _Value = (sbyte)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8:
                        _Value = (byte)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT16:
                        _Value = (short)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT16:
                        _Value = (UInt16)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT32:
                        _Value = (Int32)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT64:
                        _Value = (Int64)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_DOUBLE:
                        _Value = (double)0;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING:
                        _Value = "";
                        break;
                }
            }
        }

        // プライベートコンストラクタ（外部よりインスタントを作成させないように）
        private EdgeService()
        {
        }

        // サービスアドオンのインスタントを取得する
        public static EdgeService GetInstance()
        {
            // The instance is created by the static initializer and the constructor is private, so
            // Gather, the timer and the MntTagCls setters all reach the same EGAPI and tags.
            return service;
        }

        /// <summary>
        /// Runs the whole initialization in a fixed order and returns -1 only when an exception
        /// escapes; the handled failures below log, record the error and still return the no-error
        /// code, so their outcome is visible only through the log and the error tags.
        /// </summary>
        public int Startup(MainWindow Main)
        {
            int iStatus;

            try
            {
                // Marks initialization as in progress; a start message arriving from here on
                // switches the state to the init-run value instead of starting at once.
                SetInitStatus(CDefine.INIT_STS_INIT);       // 初期化中

                // 参照等の取得
                _Main = Main;
                EGAPI = new RTedge.edge_API();                         // edgelibの取得

                RTedge.edge_API.EDGECONFIG _config = EGAPI.EDGE_CONFIG_DEFAULT;
                // Routing framework messages to MsgHandler here is what makes start, stop, end and
                // trigger messages reach this class once EgInit succeeds.
                _config.mInstMessFunc = MsgHandler;
                iStatus = EGAPI.EgInit(_config);                // 初期処理

                // 初期化エラー
                if (iStatus != (int)RTedge.api_err.EGAPI_NOERR)
                {
                    PrintLog("ERR", "Failed to initialize. Please check the environment.");
                    SetErrorID((uint)iStatus);
                    // At this point CreateMntTag has not run, so the SetErrorID call above finds
                    // ErrorID null and records nothing; only the log entry remains.
                    return (int)RTedge.api_err.EGAPI_NOERR;
                }

                //
                // 初期化正常に行えた場合は以下を実施
                //

                // サービス名取得（リアル名）
                if (EGAPI.EGFW.ServiceRealName != null)
                {
                    ServiceRealName = EGAPI.EGFW.ServiceRealName;
                }

                // アドオンタグの準備
                gather = new Gather();
                // Must come before the timer construction and SetErrorID, because the timer
                // constructor writes ServiceIndLive and SetErrorID does nothing while ErrorID is
                // null.
                CreateMntTag();                         // 管理用のdsvarからのロード
                // The interval is in milliseconds, so the live counter advances about once per
                // second once RefleshStart is called.
                ServiceIndLiveTimer = new ServiceLiveIndicatorTimer(this, 1000);     // ライブカウンタタイマーのインスタンス取得
                // Clears the error tags before the indicator tags are created; CreateIndicater
                // clears them again afterwards.
                SetErrorID(0);                          // エラーID
                CreateIndicater();                      // Indicator-Tag作成

                // Fills Cycle, the folder path, the list path, AutoRun and SkipFirstFlag from
                // their tags; GetGatherFileList and CheckOutFolder below depend on the two path
                // values read here, so the order cannot be swapped.
                GetProperty();                          // プロパティー値の読込

                // 収集対象リストの取得
                iStatus = GetGatherFileList();
                // A missing, invalid or unset list path ends Startup here, so neither the gather
                // loop nor the live timer is started and InitState stays in the in-progress state.
                if (iStatus != (int)RTedge.api_err.EGAPI_NOERR)
                {
                    PrintLog("ERR", "Does not set Gather File List at ECI(XML). Please check the ECI(XML) File.");
                    SetErrorID((uint)iStatus);
                    return (int)RTedge.api_err.EGAPI_NOERR;
                }

                // 出力フォルダのチェック
                iStatus = CheckOutFolder();
                if (iStatus != (int)RTedge.api_err.EGAPI_NOERR)
                {
                    SetErrorID((uint)iStatus);
                    return (int)RTedge.api_err.EGAPI_NOERR;
                }

                // 収集中スレッドの割り込みオブジェクト
                ThreadInfo_Gather = CreateOutThreadInfo();   // 収集スレッドの作成

                // スレッドサービスの起動
                if ((GatherFileList.Count > 0) && ((ulong)Cycle.Value) > 0)
                {
                    // Not awaited: the async void method returns at its first await and the loop
                    // keeps running on the thread pool. It is started only when the list has
                    // entries and Cycle is above zero, so a zero cycle disables cyclic gathering
                    // for the whole run.
                    ThreadGatherService(ThreadInfo_Gather.threadCTS.Token, ThreadInfo_Gather);
                }

                // タイマの起動
                ServiceIndLiveTimer.RefleshStart();

                //
                // [準備中]の場合は運転を自動開始する。
                // [準備中]以外の場合は、外部起動待ちとする。
                // 
                if (CheckInitRun())
                {
                    // A start message received during Startup left InitState at the init-run
                    // value; the state is set to init-end first because later gather paths require
                    // it, then the run flag is raised.
                    SetInitStatus(CDefine.INIT_STS_INITEND);   //　初期化終了
                    StartService();     // サービス初期運転設定
                }

                // エッジサービス初期処理終了
                SetInitStatus(CDefine.INIT_STS_INITEND);       // 初期化終了

            }
            catch (Exception ex)
            {
                // Any unexpected exception marks the service with the maximum error ID, which also
                // raises the service error tag once the tags exist.
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                SetErrorID(uint.MaxValue);
                return -1;
            }

            return (int)RTedge.api_err.EGAPI_NOERR;
        }

        // サービス名取得(リアル名)
        public string GetServiceName()
        {
            // Prefers the name supplied by the framework and falls back to DefServiceName when
            // none was given, so tag names stay well-formed either way.
            if (ServiceRealName.Length > 0)
            {
                return ServiceRealName;
            }
            else
            {
                return DefServiceName;
            }
        }

        // デフォルトサービス名
        public string DefServiceName = "EgMGather";

        // サービス名から短縮名称に置き換えたデータサービスのサービスタグを取得する
        public string GetServiceTagName(string TagTailName)
        {
            // For example, with the default name and "Cycle" this yields SERVICE.EgMGather.Cycle.
            return string.Format("SERVICE.{0}.{1}", GetServiceName(), TagTailName);
        }

        // EdgeSystem定義のフラグタグを作成
        public string GetSystemTagName(string TagTailName)
        {
            return string.Format("EDGESYSTEM.{0}", TagTailName);
        }

        // 管理用タグのロード
        public void CreateMntTag()
        {
            // サービス汎用フラグ
            ServiceIndRun = new MntTagCls(GetServiceTagName("Run"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL);
            ServiceIndStatus = new MntTagCls(GetServiceTagName("Status"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8);
            // ServiceIndError and Error are built on the same SERVICE.<name>.Error tag, so writes
            // through either object land on one tag.
            ServiceIndError = new MntTagCls(GetServiceTagName("Error"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL);
            ServiceIndLive = new MntTagCls(GetServiceTagName("Live"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32);
            // Cycle is read as a number of seconds by the gather loop; zero means no cyclic
            // gathering.
            Cycle = new MntTagCls(GetServiceTagName("Cycle"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT64);

            // プロパティ
            AutoRun = new MntTagCls(GetServiceTagName("AutoRun"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL);

            // システム定義汎用
            Error = new MntTagCls(GetServiceTagName("Error"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL);

            // データサービス汎用
            ErrorID = new MntTagCls(GetServiceTagName("ErrorID"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32);
            ExecuteCnt = new MntTagCls(GetServiceTagName("ExecuteCnt"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32);
            ThreadCnt = new MntTagCls(GetServiceTagName("ThreadCnt"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32);
            Gather_FolerPath = new MntTagCls(GetServiceTagName("FolerPath"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING);
            Gather_ListPath = new MntTagCls(GetServiceTagName("ListPath"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING);
            SkipFirstFlag = new MntTagCls(GetServiceTagName("SkipFirstFlag"), RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL);
        }

        //
        // メッセージハンドラ
        // 戻り値: 0:正常, -1:非該当
        //
        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            try
            {
                // Returns 0 for a handled message and -1 for an unknown number or when a handler
                // throws.
                switch (messNo)
                {
                    // Start before Startup has finished is not lost: the init-run state is set
                    // instead, and Startup starts the service when it completes.
                    case 102: // 運転開始
                        if (CheckInitEnd())
                        {
                            StartService();
                        }
                        else
                        {
                            SetInitStatus(CDefine.INIT_STS_INITRUN);   // 自動処理開始
                        }
                        break;
                    // End notice: finalizes the edge library and closes the main window.
                    case 101:   // 終了通知
                        Cleanup();
                        break;
                    case 103:   // 運転停止                        
                        PauseService();
                        break;
                    // A gather request from outside runs one gather immediately, but only after
                    // initialization has ended; fnGatherOn still requires the run flag.
                    case CDefine.EM_MAINTE_GATHER: // SERVICE.<ServiceName>.Event_Call #0
                        if (CheckInitEnd())
                        {
                            fnGatherOn();
                        }
                        break;
                    // Tag triggers are decoded and acted on only after initialization has ended;
                    // earlier ones are dropped.
                    case 250: // タグトリガ
                        if (CheckInitEnd())
                        {
                            fnTagTriggerOn(paramArray);
                        }
                        break;
                    default:
                        return -1;
                }
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }

            return 0;
        }

        // 運転開始
        public int StartService()
        {
            try
            {
                // Raising the run flag is what lets both the cyclic loop and the message paths
                // actually gather.
                ServiceIndRun.Value = true;
                return (int)RTedge.api_err.EGAPI_NOERR;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        //
        // 異常状態の設定
        //
        public void SetErrorID(uint _ErrorID)
        {
            // 管理用タグ作成前（初期化エラー時）はタグがないためセットしない
            if (ErrorID == null)
            {
                // Before CreateMntTag runs there is no tag object to write, so errors raised that
                // early are silently not recorded.
                return;
            }

            // エラーステータスをセット
            ErrorID.Value = _ErrorID;

            // Keeps the error indicator consistent with the ID at once; the live timer repeats the
            // same mapping every tick.
            if (_ErrorID == 0)
            {
                ServiceIndError.Value = false;
            }
            else
            {
                ServiceIndError.Value = true;
            }
        }

        //
        // インジケーター作成
        //
        public int CreateIndicater()
        {
            // The create results are combined with bitwise OR into one status; Startup does not
            // inspect it.
            int iStatus = (int)RTedge.api_err.EGAPI_NOERR;

            //
            // ステータスタグの作成
            // （本来であればステータスDBを参照して及び、0x型とタグの矛盾がないかをチェックし、あるものはスキップすべきだが、）
            // 割愛。
            // 

            // ステータス管理用タグ
            iStatus |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Status", GetServiceName()), (int)RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8, 1, "", "service status");
            iStatus |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Error", GetServiceName()), (int)RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8, 1, "", "service status");
            iStatus |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.ErrorID", GetServiceName()), (int)RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32, 4, "", "service etc last Error ID");
            iStatus |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Run", GetServiceName()), (int)RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL, 1, "", "service runnning");

            //
            // インジケーター初期化
            //
            ServiceIndError.Value = false;
            // The 0u literals matter because the setters unbox to uint.
            ErrorID.Value = 0u;
            ExecuteCnt.Value = 0u;

            return iStatus;
        }

        //
        // Define Property for Tag Value
        //
        public bool GetProperty()
        {
            bool bSts;

            // Each read that fails leaves the tag object at its InitValue zero or empty value;
            // each read that succeeds is also written back to the tag through the Value setter.
            bSts = true;
            bSts |= GetTagValueTagCls(ref Cycle, (ulong)0);
            bSts |= GetTagValueTagCls(ref Gather_FolerPath, "");
            bSts |= GetTagValueTagCls(ref Gather_ListPath, "");
            bSts |= GetTagValueTagCls(ref AutoRun, false);
            bSts |= GetTagValueTagCls(ref SkipFirstFlag, false);

            return bSts;
        }

        // 収集リストファイルの取得
        public int GetGatherFileList()
        {
            try
            {
                // An empty path, an invalid path and a missing file each return their own CDefine
                // error code, which Startup records as the error ID.
                string sGatherList = (string)Gather_ListPath.Value;
                if (sGatherList.Length > 0)
                {
                    string work = sGatherList;
                    // The helper receives the path by ref, and the possibly adjusted copy in work,
                    // not the tag value, is what the existence check and the reader use.
                    if (!EgMaint.CommonFunc.fnIsValidPath(ref work))
                    {
                        PrintLog("ERR", "収集ファイルリストパスが正しくありません。収集機能は実行されません。");
                        return (int)CDefine.ERR_GATHER_FATAL_TARGETFILE;
                    }

                    // フォルダ存在チェック
                    if (!File.Exists(work))
                    {
                        PrintLog("ERR", "収集ファイルリストが存在しません。収集機能は実行されません。");
                        return (int)CDefine.ERR_GATHER_EXIST_TARGETFILE;
                    }

                    // Entries are appended to the existing list without clearing it first.
                    fnExtractGatherList(work, ref GatherFileList);  // 収集対象一覧をLISTに格納
                }
                else
                {
                    // An empty list path is treated as an error, unlike an empty output folder
                    // path in CheckOutFolder.
                    PrintLog("ERR", "収集ファイルリストパスが指定されていません。収集機能は実行されません。");
                    return (int)CDefine.ERR_GATHER_NOTSET_TARGETFILE;
                }

                return (int)RTedge.api_err.EGAPI_NOERR;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        // 出力フォルダチェック
        public int CheckOutFolder()
        {
            try
            {
                // フォルダ存在チェック
                string sFolderPath = (string)Gather_FolerPath.Value;   // フォルダパス
                // An empty folder path passes the check unchanged; only a non-empty path is
                // validated and required to exist.
                if (sFolderPath.Length > 0)
                {
                    string work = sFolderPath;
                    if (!EgMaint.CommonFunc.fnIsValidPath(ref work))
                    {
                        PrintLog("ERR", "出力フォルダパスが正しくありません。収集機能は実行されません。");
                        return (int)CDefine.ERR_GATHER_FATAL_OUTDIR;
                    }

                    // フォルダ存在チェック
                    if (!Directory.Exists(work))
                    {
                        PrintLog("ERR", "出力フォルダパス[" + work + "]が存在しません。収集機能は実行されません。");
                        return (int)CDefine.ERR_GATHER_FATAL_OUTDIR;
                    }
                }

                return (int)RTedge.api_err.EGAPI_NOERR;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        // 収集対象リスト抽出
        private void fnExtractGatherList( string srFilePath, ref List<String> lsList)
        {
            // The list file is read as UTF-8, one entry per line.
            using (StreamReader work = new StreamReader(srFilePath, Encoding.UTF8))
            {
                string recStr = "";
                while ((recStr = work.ReadLine()) != null)
                {
                    // Empty lines are skipped before trimming; lines holding only spaces or
                    // separators are caught by the length check below.
                    if ("" == recStr)
                    {
                        continue;
                    }

                    recStr = recStr.Trim();                                 // 前後スペース除去
                    // For example, on Windows the line "  D:\logs\app\  " becomes "D:\logs\app":
                    // spaces are trimmed first, then trailing backslashes.
                    recStr = (recStr.TrimEnd(Path.DirectorySeparatorChar)); // 末尾のセパレータ除去   
                    // A line whose first character after trimming is # is a comment and is not
                    // added.
                    if (recStr.Length == 0 || "#" == recStr.Substring(0, 1))
                    {
                        continue;
                    }

                    // Duplicate lines are kept as separate entries.
                    lsList.Add(recStr);                                  // 出力リストに積む
                }
            }
        }

        // 送信スレッドの作成
        public IO_TRDINFO CreateOutThreadInfo()
        {
            IO_TRDINFO tri = new IO_TRDINFO();
            // Initial count 1 and maximum 1 let the first WaitAsync pass immediately, so the first
            // cycle runs at once rather than after one period; the loop then keeps the count
            // between 0 and 1 by releasing once per wait.
            tri.hTrigSem = new SemaphoreSlim(1, 1); // hTrigSem
            tri.threadCTS = new CancellationTokenSource(); // threadCTS

            return tri;
        }

        // 収集発行スレッドスレッド処理
        public async void ThreadGatherService(CancellationToken cancelToken, IO_TRDINFO trdInfo)
        {
            // Each cycle takes the semaphore, gathers unless it is the first cycle and
            // SkipFirstFlag is set, sleeps Cycle seconds and releases the semaphore for the next
            // cycle.
            try
            {
                // 対象ファイルがない
                if (GatherFileList.Count < 1)
                {
                    // Records ERR_GATHER_NOTTARGETFILE and returns without starting the loop when
                    // the list is empty.
                    PrintLog("ERR", "Stop OUT Service. Because Gather File is NULL.");
                    SetErrorID(CDefine.ERR_GATHER_NOTTARGETFILE);
                    return;
                }

                // 初回スキップフラグ
                bool bSkipFirstFlag = (bool)SkipFirstFlag.Value;

                // The loop runs on the thread pool because Thread.Sleep below blocks the thread
                // for a whole period.
                await Task.Run(async () =>
                {
                    while (true)
                    {
                        // WAIT処理
                        await trdInfo.hTrigSem.WaitAsync();

                        // タスクのキャンセル（強制終了）の場合
                        if (cancelToken.IsCancellationRequested)
                        {
                            // Cancellation is checked only after a wait completes, so a request
                            // takes effect at the start of the next cycle.
                            break;
                        }

                        // 送信周期がセットされている場合のみ実行
                        if (((ulong)Cycle.Value) > 0)
                        {
                            // 初回だけ無視にする
                            if (!bSkipFirstFlag)
                            {
                                //
                                // 収集処理
                                // 
                                if (CheckInitEnd() && (Boolean)ServiceIndRun.Value)
                                {
                                    // A cycle gathers only when initialization has ended and the
                                    // run flag is set; otherwise the cycle still sleeps and
                                    // repeats, so pausing keeps the loop alive without gathering.
                                    fnGatherOn();
                                    ThreadCnt.Value = ++trdInfo.uiOpeCnt;
                                }
                            }
                            else
                            {
                                // With SkipFirstFlag set, the first cycle only clears the local
                                // copy and sleeps; for example with Cycle 60 the first gather
                                // happens about 60 seconds after start.
                                bSkipFirstFlag = false;
                            }

                            // 次の周期まで待つ
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds((ulong)Cycle.Value));

                            // The release happens only inside the Cycle > 0 branch; if Cycle reads
                            // 0 at the check, nothing releases the semaphore and the loop stays
                            // blocked at WaitAsync.
                            trdInfo.hTrigSem.Release();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                PrintLog("ERR", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
            }
        }

        // タグ値の取得
        public bool GetTagValue(string TagName, RTedge.EGDEFINE.egTagDataType Type, object defvalue, ref object target)
        {
            try
            {
                int iSts = 0;

                // target is preset to the default so a caller that ignores the false return still
                // gets a usable value.
                target = defvalue;  // 排他アクセスのタイミングにより取れない場合もあるため、デフォルト値を格納
                string LogString = "";
                object work = new object();

                // Strings go through fnTagReadString because their read needs the tag size first;
                // other types are read as an object and converted in the switch below.
                if (Type == RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING)
                {
                    // 文字列の場合は、サイズを先に取得してタグ値領域を確保する。
                    if (!fnTagReadString(TagName, ref LogString))
                    {
                        return false;
                    }
                }
                else
                {
                    // Any read error returns false immediately, so the conversion switch is
                    // reached only after a successful read.
                    iSts = EGAPI.EgTagRead(TagName, ref work, false);   // L/TAG値の読込

                    // TAG取得エラー
                    if (iSts != (int)RTedge.api_err.EGAPI_NOERR)
                    {
                        return false;
                    }
                }

                // The Convert calls turn the raw read object into the exact .NET type the
                // MntTagCls setter will unbox later.
                switch (Type)
                {
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_BOOL:
                        // BOOL
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToBoolean(work) : (bool)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT8:
                        // SBYTE
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToSByte(work) : (sbyte)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT8:
                        // BYTE
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToByte(work) : (byte)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT16:
                        // INT16
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToInt16(work) : (short)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT16:
                        // UINT16
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToUInt16(work) : (UInt16)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT32:
                        // INT32
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToInt32(work) : (int)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT32:
                        // UINT32
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToUInt32(work) : (UInt32)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_INT64:
                        // INT64
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToInt64(work) : (Int64)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_UINT64:
                        // UINT64
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToUInt64(work) : (UInt64)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_SINGLE:
                        // SINGLE
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToSingle(work) : (float)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_DOUBLE:
                        // DOUBLE
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? Convert.ToDouble(work) : (double)defvalue);
                        break;
                    case RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING:
                        // 文字列
                        target = ((iSts == (int)RTedge.api_err.EGAPI_NOERR) ? LogString : "");
                        break;
                }

                // 値取得
                if (Type == RTedge.EGDEFINE.egTagDataType.EG_TAGTYP_STRING)
                {
                    // Every successful read is logged at DBG level with its tag name and value.
                    PrintLog("DBG", string.Format("'{0}': {1}", TagName, LogString));
                }
                else
                {
                    PrintLog("DBG", string.Format("'{0}': {1}", TagName, work));
                }

                return true;

            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return false;
            }
        }

        // Tag管理型から、タグの値を直接書き込む版
        public bool GetTagValueTagCls(ref MntTagCls myTag, object defvalue)
        {
            try
            {
                object target = new object();

                // Copies the value into the tag object, and so writes it back to the edge tag,
                // only when the read succeeded; on failure the object keeps its previous value.
                bool bSts = GetTagValue(myTag.TagName, myTag.Type, defvalue, ref target);
                if (bSts)
                {
                    myTag.Value = target;
                }

                return bSts;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return false;
            }
        }

        // タグのアドレスを取得し、アドレス文字列を返却する
        public string GetTagAddress(string TagName)
        {
            string stAddr = "";

            try
            {
                object work = new object();

                // 管理用TAGのアドレスを取得する。
                if (EGAPI.EgTagGetProperty(TagName, "Address", ref work) == (int)RTedge.api_err.EGAPI_NOERR)
                {
                    // Returns an empty string when the Address property cannot be read or the call
                    // throws.
                    stAddr = work.ToString();
                    return stAddr;
                }
                else
                {
                    return stAddr;
                }
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return stAddr;
            }
        }

        // タグのエントリ番号を取得する。
        private bool GetTagEntry(string TagName, ref IntPtr entry)
        {
            try
            {
                object work = new object();

                // タグプロパティ取得処理 
                if (EGAPI.EgTagGetProperty(TagName, "Entry", ref work) == (int)RTedge.api_err.EGAPI_NOERR)
                {
                    // The Entry property is unboxed directly to IntPtr; a tag without that
                    // property is logged at DBG level as not defined and false is returned.
                    entry = (IntPtr)work;
                    return true;
                }

                // タグプロパティ取得エラー
                PrintLog("DBG", string.Format("'{0}': Not Defined XML.", TagName));
                return false;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return false;
            }
        }


        // タグ値の読み込み(文字列)
        private bool fnTagReadString(string TagName, ref string strValue)
        {
            try
            {
                int iSts = 0;
                object work = 0;

                // タグサイズ情報（MAX文字数を含んだサイズ）を取得する
                iSts = EGAPI.EgTagGetProperty(TagName, "Size", ref work);
                if (iSts == (int)RTedge.api_err.EGAPI_NOERR)
                {
                    // The Size property gives the tag's maximum size including the character
                    // limit, and it is passed as the buffer size for the string read.
                    iSts = EGAPI.EgTagReadString(TagName, ref strValue, (ushort)work);
                    if (iSts == (int)RTedge.api_err.EGAPI_NOERR)
                    {
                        return true;
                    }
                    else
                    {
                        // タグ読込エラー
                        PrintLog("ERR", string.Format("'{0}': TagReadString Error[{1}].", TagName, iSts));
                    }
                }
                else
                {
                    // タグプロパティ取得エラー
                    PrintLog("DBG", string.Format("'{0}': Not Defined XML.", TagName));
                }

                return false;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return false;
            }
        }
        // 処理の最初から最後まで
        public void fnGatherOn()
        {
            // Does nothing unless the run flag is set and the list has at least one entry; each
            // run passes the configured output folder and list path to Gather.Execute and then
            // adds one to ExecuteCnt, which wraps to 0 after uint.MaxValue.
            if ((bool)ServiceIndRun.Value && GatherFileList.Count > 0)
            {
                // 収集処理
                gather.Execute((string)Gather_FolerPath.Value, (string)Gather_ListPath.Value);

                // 実行回数を加算
                ExecuteCnt.Value = ((uint)ExecuteCnt.Value) + 1;
            }
        }

        // タグトリガ受信プロシージャ
        public void fnTagTriggerOn(byte[] paramArray)
        {
            int iLen;                       // アドレス構造体の長さ
            ushort trigNo;                  // 全体のトリガ件数
            RTedge.EGTAGTRIGINFO[] Trig = null;    // 個別のトリガ情報

            try
            {
                // Null ならとんぼ帰り
                if (EGAPI.EGFW.tagTriggerList.Count < 1)
                {
                    // No triggers are registered with the framework, so nothing in the message can
                    // match.
                    return;
                }

                // 受け取った byte配列から、トリガ件数を取得
                trigNo = BitConverter.ToUInt16(paramArray, 0);

                // 対象がなければとんぼ帰り
                if (trigNo == 0)
                {
                    return;
                }

                // MAX TIRG 件数以上はとんぼ帰り
                if (trigNo > 100)
                {
                    // Counts above 100 are ignored as a whole, not truncated.
                    return;
                }

                // The message holds a two-byte count followed by that many packed structures; with
                // a count of 3 and a structure size of 16 bytes, the entries start at offsets 2,
                // 18 and 34.
                iLen = Marshal.SizeOf(typeof(RTedge.EGTAGTRIGINFO));
                Trig = new RTedge.EGTAGTRIGINFO[trigNo];

                // それぞれのトリガから値を拾う
                for (int i = 0; i < trigNo; i++)
                {
                    // サイズ部分から、構造体に変換する
                    byte[] work = new byte[iLen];
                    // If paramArray is shorter than the count implies, Array.Copy throws and the
                    // catch below logs it, abandoning the remaining entries.
                    Array.Copy(paramArray, (i * iLen) + 2, work, 0, iLen);
                    Trig[i] = ByteArrayToStructure<RTedge.EGTAGTRIGINFO>(work);

                    // 対象トリガがにセットされていて有効な値の場合に本処理実施
                    if ((EGAPI.EGFW.tagTriggerList.Count > Trig[i].arrNo) &&
                        Trig[i].var == 1)
                    {
                        // One gather runs per matching entry, so a message with several valid
                        // entries causes several gathers in a row.
                        fnGatherOn();
                    }
                }

            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return;
            }
        }

        // function to convert the byte array to a specified structure type.
        // バイト配列を、指定した構造体に変換する。
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pinning keeps the array from moving while PtrToStructure reads it; the finally
            // releases the pin even when marshalling throws.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        // 運転一時停止（IO処理等）
        public int PauseService()
        {
            try
            {
                // Only clears the run flag; the cyclic loop keeps waking up and sleeping but skips
                // gathering until the flag is set again.
                ServiceIndRun.Value = false;
                return (int)RTedge.api_err.EGAPI_NOERR;
            }
            catch (Exception ex)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        // 初期化(終了時)
        public void EdgeFinalize()
        {
            // timer stop
            ServiceIndLiveTimer.RefleshStop();

            // The gather semaphore exists only if Startup got as far as creating the thread
            // information.
            if (ThreadInfo_Gather != null && ThreadInfo_Gather.hTrigSem != null)
            {
                ThreadInfo_Gather.hTrigSem.Dispose();           // 同期オブジェクト
            }
            // The edge library is finalized last, after the timer that writes tags through it has
            // been stopped.
            EGAPI.EgFinalize();
        }

        // 終了時の後片付け（すぐ終了）
        public int Cleanup()
        {
            // Finalize.
            EdgeFinalize();

            // メインWindowを閉じる。
            Process.GetCurrentProcess().CloseMainWindow();

            // Finalization runs before the main window is asked to close, so the timer is stopped
            // before the process begins shutting down.
            return (int)RTedge.api_err.EGAPI_NOERR;
        }

        //
        // 状態ステータス設定
        //
        public void SetInitStatus(byte sts)
        {
            // The only place InitState changes; Startup and MsgHandler both go through it.
            InitState = sts;
        }

        //
        // エッジサービスの初期化処理が全て完了しているかチェック
        //
        public bool CheckInitEnd()
        {
            // True only in the init-end state; the gather message, tag triggers and each cycle of
            // the gather loop all check it.
            return (InitState == CDefine.INIT_STS_INITEND) ? true : false;
        }

        // 初期化中で、処理可能状態かチェック
        public bool CheckInitRun()
        {
            // True only after a start message arrived while Startup was still running.
            return (InitState == CDefine.INIT_STS_INITRUN) ? true : false;
        }

        // ログメッセージ出力
        public void PrintLog(string stMode, string stFormatMess, params string[] args)
        {
            // '%'は ログ出力時に書式指定文字列の扱いになるので置き換え。
            string stNewFormatMess = stFormatMess.Replace("%", "%%");

            try
            {
                // The format text is passed with percent signs doubled, for example "50%" becomes
                // "50%%", and any exception from the logger is swallowed so logging never breaks
                // the caller.
                RTedge.edge_FW._PrintSysLog(GetServiceName(), stMode, stNewFormatMess, args);
            }
            catch
            {

            }
        }

    }
}
