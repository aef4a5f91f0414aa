/*
 * Wraps one gather run for EdgeService: Execute passes the output folder and list path to the edge
 * library's gather call, and any failure status or exception is recorded as ERR_NOT_START_PROCESS
 * and logged.
 */
using System;
using System.Reflection;

namespace EgMGather
{
    public class Gather
    {
        /// <summary>
        /// Taken from the shared instance when the object is built; EGAPI is read from it only when
        /// Execute runs, so it must have been created by then.
        /// </summary>
        private EdgeService EGS = EdgeService.GetInstance();

        public Gather()
        {
        }

        public void Execute(string FolderPath, string ListPath)
        {
            // 収集処理の実行
            try
            {
                // A non-success status is handled like an exception: the error ID is set and a
                // message asks to check that the gather executable exists.
                if(EGS.EGAPI.EgGatherExecute(FolderPath, ListPath) != (int)RTedge.api_err.EGAPI_NOERR)
                {
                    EGS.SetErrorID(CDefine.ERR_NOT_START_PROCESS);
                    EGS.PrintLog("ERR", "IxnetroGather.exe の起動に失敗しました。 ファイルが存在するか確認してください");
                }
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(CDefine.ERR_NOT_START_PROCESS);
                EGS.PrintLog("ERR", "IxnetroGather.exe の起動に失敗しました。 ファイルが存在するか確認してください");
                EGS.PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
            }
        }

        // EXITED EVENT
        public void proc_Exited(object sender, EventArgs e)
        {
        }
    }
}
