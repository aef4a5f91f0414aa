namespace EgMGather
{
    /// <summary>
    /// 定数クラス
    /// </summary>
	public static class CDefine
    {


        #region 終了理由

        /// <summary>正常終了</summary>
        public const uint SUCCESS = 0;
        /// <summary>起動したプロセスが取りきれてない場合</summary>
        public const uint ERR_NOT_START_PROCESS = 9;
        /// <summary>ターゲットファイル読込失敗 ファイル単位：警告</summary>
        public const uint ERR_GATHER_NOTTARGETFILE = 17;
        /// <summary>ターゲットファイル読込失敗 パラメータファイル単位：継続エラー</summary>
        public const uint ERR_GATHER_FATAL_TARGETFILE = 18;
        /// <summary>対象ファイルが存在しない場合（コピー元）にエラー</summary>
        public const uint ERR_GATHER_EXIST_TARGETFILE = 19;
        /// <summary>ターゲットファイル未設定</summary>
        public const uint ERR_GATHER_NOTSET_TARGETFILE = 20;
        /// <summary>出力先フォルダ作成失敗：継続エラー</summary>
        public const uint ERR_GATHER_FATAL_OUTDIR = 21;

        /// <summary>致命的エラー</summary>
        public const uint ERR_FATAL_ERROR = 0xFFFFFFFF;
        /// <summary>Try-Catchエラー</summary>
        public const uint ERR_TRY_CATCH = 0x00010000;

        #endregion
        #region 起動状態

        /// <summary>起動前</summary>
        public const int INIT_STS_IDLE = 0;
        /// <summary>初期化処理中</summary>
        public const int INIT_STS_INIT = 1;

        /// <summary>初期化処理のフォルダー作成+監視開始中</summary>
        public const int INIT_STS_INITRUN = 2;

        /// <summary>初期化処理のフォルダー作成+監視 完了</summary>
        public const int INIT_STS_INITEND = 3;
        #endregion

        #region スレッド判定
        /// <summary>
        /// EM情報収集
        /// </summary>
        public const int EM_MAINTE_GATHER = 12602;
        #endregion
    }
}
