// RTedge エッジシステムライブラリの代替（スタブ）
// 実物のエッジシステム（ホスト）は入手できないため、EgMGather が呼び出すメンバーのみを
// 呼び出し元から書き起こしたもの。タグはメモリ上に保持し、設定は実行ファイルと同じフォルダの ECI.xml から読み込む。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace RTedge
{
    /// <summary>API戻り値</summary>
    public enum api_err
    {
        /// <summary>正常終了</summary>
        EGAPI_NOERR = 0,

        /// <summary>エラー（タグ・プロパティ未定義等）</summary>
        EGAPI_ERROR = 1,
    }

    /// <summary>定義</summary>
    public static class EGDEFINE
    {
        /// <summary>タグデータタイプ</summary>
        public enum egTagDataType
        {
            EG_TAGTYP_BOOL = 1,
            EG_TAGTYP_INT8,
            EG_TAGTYP_UINT8,
            EG_TAGTYP_INT16,
            EG_TAGTYP_UINT16,
            EG_TAGTYP_INT32,
            EG_TAGTYP_UINT32,
            EG_TAGTYP_INT64,
            EG_TAGTYP_UINT64,
            EG_TAGTYP_SINGLE,
            EG_TAGTYP_DOUBLE,
            EG_TAGTYP_STRING,
        }
    }

    /// <summary>タグトリガ情報</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EGTAGTRIGINFO
    {
        /// <summary>tagTriggerList の要素番号</summary>
        public int arrNo;

        /// <summary>トリガ値（1:ON）</summary>
        public int var;
    }

    /// <summary>エッジフレームワーク情報</summary>
    public class edge_FW
    {
        /// <summary>サービス名（リアル名）</summary>
        public string ServiceRealName = null;

        /// <summary>タグトリガ一覧（ホストが設定する）</summary>
        public List<string> tagTriggerList = new List<string>();

        /// <summary>
        /// システムログ出力（標準出力に1行出力）
        /// </summary>
        /// <param name="stService">サービス名</param>
        /// <param name="stMode">モード</param>
        /// <param name="stFormat">書式（'%'は'%%'で渡される）</param>
        /// <param name="args">引数</param>
        public static void _PrintSysLog(string stService, string stMode, string stFormat, params string[] args)
        {
            string stMsg = (args != null && args.Length > 0) ? string.Format(stFormat, args) : stFormat;
            Console.WriteLine("{0:yyyy/MM/dd HH:mm:ss},{1},{2},{3}", DateTime.Now, stService, stMode, stMsg.Replace("%%", "%"));
        }
    }

    /// <summary>エッジライブラリ</summary>
    public class edge_API
    {
        /// <summary>インスタンスメッセージ受信関数</summary>
        public delegate int InstMessFunc(string senderName, int messNo, byte[] paramArray);

        /// <summary>初期化設定</summary>
        public struct EDGECONFIG
        {
            /// <summary>メッセージハンドラ</summary>
            public InstMessFunc mInstMessFunc;
        }

        /// <summary>設定ファイル名</summary>
        private const string ECI_FILE = "ECI.xml";

        /// <summary>運転開始メッセージ</summary>
        private const int MSG_START = 102;

        /// <summary>フレームワーク情報</summary>
        public edge_FW EGFW = new edge_FW();

        /// <summary>初期設定値</summary>
        public EDGECONFIG EDGE_CONFIG_DEFAULT = new EDGECONFIG();

        /// <summary>メッセージハンドラ</summary>
        private InstMessFunc m_fnMessFunc = null;

        /// <summary>タグ（タグ名、値）</summary>
        private ConcurrentDictionary<string, object> m_dcTag = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// 初期化（ECI.xml があればサービスのタグを読み込み、AutoRun なら運転開始を通知する）
        /// </summary>
        /// <param name="config">初期化設定</param>
        public int EgInit(EDGECONFIG config)
        {
            m_fnMessFunc = config.mInstMessFunc;

            string srEci = Path.Combine(AppContext.BaseDirectory, ECI_FILE);
            if (!File.Exists(srEci))
            {
                return (int)api_err.EGAPI_NOERR;
            }

            XElement xeRoot = XDocument.Load(srEci).Root;
            EGFW.ServiceRealName = (string)xeRoot.Attribute("Service");
            foreach (XElement xeTag in xeRoot.Elements("Tag"))
            {
                m_dcTag[(string)xeTag.Attribute("Name")] = xeTag.Value;
            }

            object work = null;
            bool boAutoRun = false;
            if (EgTagRead(string.Format("SERVICE.{0}.AutoRun", EGFW.ServiceRealName), ref work, false) == (int)api_err.EGAPI_NOERR &&
                bool.TryParse(work.ToString(), out boAutoRun) && boAutoRun && m_fnMessFunc != null)
            {
                m_fnMessFunc(EGFW.ServiceRealName, MSG_START, new byte[0]);
            }

            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>終了処理</summary>
        public int EgFinalize()
        {
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>タグ作成（既にある場合はそのまま）</summary>
        public int EgTagCreate(string TagName, int Type, int Size, string Address, string Comment)
        {
            m_dcTag.TryAdd(TagName, null);
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>タグ書込（無い場合は作成）</summary>
        public int EgTagWrite(string TagName, object Value)
        {
            m_dcTag[TagName] = Value;
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>タグ読込</summary>
        public int EgTagRead(string TagName, ref object Value, bool boWait)
        {
            object work;
            if (!m_dcTag.TryGetValue(TagName, out work))
            {
                return (int)api_err.EGAPI_ERROR;
            }
            Value = work;
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>タグ読込（文字列）</summary>
        public int EgTagReadString(string TagName, ref string Value, ushort Size)
        {
            object work = null;
            if (EgTagRead(TagName, ref work, false) != (int)api_err.EGAPI_NOERR)
            {
                return (int)api_err.EGAPI_ERROR;
            }
            string srValue = Convert.ToString(work);
            Value = (srValue.Length > Size) ? srValue.Substring(0, Size) : srValue;
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>タグプロパティ取得（Size のみ）</summary>
        public int EgTagGetProperty(string TagName, string Property, ref object Value)
        {
            object work;
            if (Property != "Size" || !m_dcTag.TryGetValue(TagName, out work))
            {
                return (int)api_err.EGAPI_ERROR;
            }
            Value = (ushort)(Convert.ToString(work).Length + 1);
            return (int)api_err.EGAPI_NOERR;
        }

        /// <summary>
        /// 収集実行（実行ファイルと同じフォルダの IxnetroGather を起動し、終了を待たない）
        /// </summary>
        /// <param name="FolderPath">出力フォルダ</param>
        /// <param name="ListPath">収集対象リストファイル</param>
        public int EgGatherExecute(string FolderPath, string ListPath)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "IxnetroGather"));
            psi.UseShellExecute = false;
            psi.ArgumentList.Add("-d=" + FolderPath);
            psi.ArgumentList.Add("-s=" + ListPath);
            Process.Start(psi).Dispose();
            return (int)api_err.EGAPI_NOERR;
        }
    }
}
