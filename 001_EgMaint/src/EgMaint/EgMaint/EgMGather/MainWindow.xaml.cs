using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using EgMaint;


namespace EgMGather
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool IsInitEndFlag = false;
        EdgeService EGS = EdgeService.GetInstance();

        public MainWindow()
        {
            ChangeUI();

            InitializeComponent();
            EGS.Startup(this);

            EGS.PrintLog("OPE", "保守コンテナ(収集機能)は動作を開始しました。");

            //OSシャットダウン時に終了処理を追加
            Microsoft.Win32.SystemEvents.SessionEnding +=
                new Microsoft.Win32.SessionEndingEventHandler(
                    SystemEvents_SessionEnding);
        }

        /// <summary>
        /// 画面非表示設定
        /// </summary>
        private void ChangeUI()
        {
            try
            {
                this.ShowInTaskbar = false;

#if !DEBUG
                this.WindowState = System.Windows.WindowState.Minimized;
#endif

                this.Hide();
            }
            catch
            {

            }
        }

        /// <summary>
        /// シャットダウン時の処理
        /// </summary>
        private void FinalizeMember()
        {
            try
            {
                EGS.PrintLog("DBG", "ファイル名:" + System.IO.Path.GetFileName(CommonFunc.GetFileName()) + ",Line:" + CommonFunc.GetLine() + ",FinalizeMember開始");
                EGS.EdgeFinalize();
                EGS.PrintLog("DBG", "ファイル名:" + System.IO.Path.GetFileName(CommonFunc.GetFileName()) + ",Line:" + CommonFunc.GetLine() + ",FinalizeMember終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(CDefine.ERR_TRY_CATCH);
                EGS.PrintLog("ERR", "ファイル名:" + System.IO.Path.GetFileName(CommonFunc.GetFileName()) + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:" + MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// シャットダウンイベント
        /// </summary>
        private void SystemEvents_SessionEnding(
            object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            FinalizeMember();
        }
    }
}
