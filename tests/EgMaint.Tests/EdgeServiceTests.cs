/*
 * Drives the EgMGather EdgeService singleton directly against the RTedge edge_API, which keeps
 * tags in memory. The constructor swaps in a fresh edge_API and Gather, creates the management
 * tags, and resets the file list and init status. Each test then writes settings into host tags,
 * sends messages, or starts the gather thread or the live timer. A gather goes through
 * EgGatherExecute, which starts the IxnetroGather executable from the test output folder without
 * waiting for it, so tests that expect an archive poll the output folder with fnWait instead of
 * checking at once. TEMP is changed for the whole process and inherited by that child, so each
 * test gets its own temp folder, and Dispose puts the old value back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using EgMGather;
using Xunit;

namespace EgMaint.Tests
{
    /// <summary>
    /// EgMGather のサービスクラスの試験。
    /// Startup は MainWindow（WPF）を要するため、Startup と同じくエッジライブラリ・収集クラス・管理用タグを用意して各処理を呼ぶ。
    /// EdgeService はシングルトンのため、試験はこのクラスにまとめる（同時には走らない）。
    /// </summary>
    public class EdgeServiceTests : IDisposable
    {
        /// <summary>
        /// One shared instance serves every test in this class, so the constructor below resets the
        /// parts that earlier tests change.
        /// </summary>
        private EdgeService EGS = EdgeService.GetInstance();

        /// <summary>試験用一時フォルダ（起動される IxnetroGather の TEMP を兼ねる）</summary>
        private string m_srTemp = Path.Combine(Path.GetTempPath(), "EdgeServiceTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>元の環境変数TEMP</summary>
        private string m_srOldTemp = Environment.GetEnvironmentVariable("TEMP");

        public EdgeServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(m_srTemp, "out"));
            File.WriteAllText(Path.Combine(m_srTemp, "a.txt"), "a");
            // This is set before any gather starts, so the IxnetroGather child inherits it and its
            // archive_* work folder lands under m_srTemp, where fnWaitZip looks for it.
            Environment.SetEnvironmentVariable("TEMP", m_srTemp);

            // A new edge_API drops every tag and trigger that a previous test wrote, because
            // edge_API holds them only in its own dictionary and list.
            EGS.EGAPI = new RTedge.edge_API();
            // gather is a private field, so it is replaced by reflection with a fresh Gather; if
            // the field were renamed, GetField would return null and the SetValue call would throw
            // a NullReferenceException.
            typeof(EdgeService).GetField("gather", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGS, new Gather());
            EGS.CreateMntTag();
            EGS.GatherFileList.Clear();
            EGS.SetInitStatus(0);
        }

        public void Dispose()
        {
            // TEMP is restored before the folder is deleted, so the rest of the process never sees
            // a TEMP that points at a removed folder.
            Environment.SetEnvironmentVariable("TEMP", m_srOldTemp);
            Directory.Delete(m_srTemp, true);
        }

        /// <summary>条件が満たされるまで待つ（上限秒数まで）</summary>
        private static bool fnWait(Func<bool> fnCond, int iSeconds)
        {
            // The condition is checked first and the deadline only after a failed check, with a 50
            // ms sleep between tries, so the method returns false the first time the condition is
            // still false once iSeconds have passed.
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
            while (!fnCond())
            {
                if (DateTime.Now > dtEnd)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>ホストのタグに設定を書き（文字列）、Startup と同じ順で読み込む</summary>
        private void fnSetting(string srCycle, string srSkipFirst)
        {
            string srList = Path.Combine(m_srTemp, "list.lst");
            // The comment and blank lines are there to be skipped: Settings_ReadFromTagsAndChecked
            // expects only a.txt in GatherFileList.
            File.WriteAllLines(srList, new[] { "# コメント", "", Path.Combine(m_srTemp, "a.txt") });
            // Values are written as strings; Settings_ReadFromTagsAndChecked shows GetProperty
            // turning "60" into 60ul and "true" into true. The tag names must match the ones
            // GetProperty reads, spelling included.
            EGS.EGAPI.EgTagWrite("SERVICE.EgMGather.Cycle", srCycle);
            EGS.EGAPI.EgTagWrite("SERVICE.EgMGather.FolerPath", Path.Combine(m_srTemp, "out"));
            EGS.EGAPI.EgTagWrite("SERVICE.EgMGather.ListPath", srList);
            EGS.EGAPI.EgTagWrite("SERVICE.EgMGather.SkipFirstFlag", srSkipFirst);

            EGS.GetProperty();
            // Both checks return 0 on success; the nonzero codes 18 to 21 are tried in
            // Settings_ReadFromTagsAndChecked.
            Assert.Equal(0, EGS.GetGatherFileList());
            Assert.Equal(0, EGS.CheckOutFolder());
        }

        /// <summary>出力フォルダにできた zip（作業フォルダが消えて完成したもの）の中身を返す</summary>
        private string[] fnWaitZip()
        {
            string srOut = Path.Combine(m_srTemp, "out");
            Assert.True(fnWait(() => Directory.GetFiles(srOut, "*_GATHER.zip").Length > 0 &&
                                     Directory.GetDirectories(m_srTemp, "archive_*").Length == 0, 30));
            // Assert.Single fails if more than one zip was made, so each test that calls this must
            // expect exactly one gather.
            using (ZipArchive zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(srOut, "*_GATHER.zip"))))
            {
                return zip.Entries.Select(e => e.FullName).ToArray();
            }
        }

        [Fact]
        public void GatherMessage_RunsIxnetroGatherOnTheList()
        {
            fnSetting("0", "false");
            // State 3 is the one in which Messages_StartPauseTriggerAndUnknown sees a start
            // message take effect; in state 1 the start is only booked.
            EGS.SetInitStatus(3);
            EGS.StartService();

            Assert.Equal(0, EGS.MsgHandler("host", EgMGather.CDefine.EM_MAINTE_GATHER, null));

            Assert.Equal(1u, (uint)EGS.ExecuteCnt.Value);
            // Entry names are full paths with '/' separators, so only the end of the name is
            // compared.
            Assert.EndsWith("/a.txt", Assert.Single(fnWaitZip()));
        }

        [Fact]
        public void Cycle_SkipsFirstThenGathers()
        {
            // 収集対象が無ければスレッドは止まり、ErrorID 17
            EGS.ThreadGatherService(CancellationToken.None, EGS.CreateOutThreadInfo());
            Assert.Equal(17u, (uint)EGS.ErrorID.Value);

            fnSetting("1", "true");
            EGS.SetInitStatus(3);
            EGS.StartService();
            EdgeService.IO_TRDINFO trdInfo = EGS.CreateOutThreadInfo();
            // ThreadGatherService returns while its loop keeps running, since the test goes on to
            // read ThreadCnt. Cancelling the token in finally stops that loop even when an assert
            // fails.
            EGS.ThreadGatherService(trdInfo.threadCTS.Token, trdInfo);
            try
            {
                // With SkipFirstFlag true and Cycle 1, no cycle may be counted in the first 500
                // ms, and one must be counted within the next 10 seconds.
                Thread.Sleep(500);
                Assert.Equal(0u, (uint)EGS.ThreadCnt.Value);
                Assert.True(fnWait(() => (uint)EGS.ThreadCnt.Value >= 1, 10));
            }
            finally
            {
                trdInfo.threadCTS.Cancel();
            }

            Assert.Equal(1u, (uint)EGS.ExecuteCnt.Value);
            Assert.EndsWith("/a.txt", Assert.Single(fnWaitZip()));
        }

        [Fact]
        public void Messages_StartPauseTriggerAndUnknown()
        {
            // 初期化中の運転開始は、初期化後の運転開始を予約する
            EGS.SetInitStatus(1);
            // 102 is the same start message number that edge_API.EgInit sends when AutoRun is
            // true; in init state 1 it only moves InitState to 2.
            Assert.Equal(0, EGS.MsgHandler("host", 102, null));
            Assert.Equal(2, EGS.InitState);
            Assert.False((bool)EGS.ServiceIndRun.Value);

            EGS.SetInitStatus(3);
            Assert.Equal(0, EGS.MsgHandler("host", 102, null));
            Assert.True((bool)EGS.ServiceIndRun.Value);
            // 103 stops the run again, and an unknown number such as 999 gives -1.
            Assert.Equal(0, EGS.MsgHandler("host", 103, null));
            Assert.False((bool)EGS.ServiceIndRun.Value);
            Assert.Equal(-1, EGS.MsgHandler("host", 999, null));

            // タグトリガ：登録済みトリガで値が1のものだけ収集する（リストが無いので IxnetroGather はすぐ終わる）
            EGS.StartService();
            EGS.GatherFileList.Add("a");
            EGS.Gather_FolerPath.Value = Path.Combine(m_srTemp, "out");
            EGS.Gather_ListPath.Value = Path.Combine(m_srTemp, "none.lst");
            EGS.EGAPI.EGFW.tagTriggerList.Add("SERVICE.EgMGather.Trigger");
            // A two-byte count of 3 is followed by three EGTAGTRIGINFO pairs (arrNo, var) of
            // four-byte ints, 26 bytes in all. The pair (0,1) is the registered trigger at index 0
            // with value 1, (0,0) has value 0, and (5,1) points past the one-entry tagTriggerList,
            // so ExecuteCnt must end at 1.
            int[] trig = { 0, 1, 0, 0, 5, 1 };
            byte[] param = BitConverter.GetBytes((ushort)3).Concat(trig.SelectMany(BitConverter.GetBytes)).ToArray();
            Assert.Equal(0, EGS.MsgHandler("host", 250, param));
            Assert.Equal(1u, (uint)EGS.ExecuteCnt.Value);
        }

        [Fact]
        public void Settings_ReadFromTagsAndChecked()
        {
            fnSetting("60", "true");
            Assert.Equal(60ul, (ulong)EGS.Cycle.Value);
            Assert.Equal(Path.Combine(m_srTemp, "out"), (string)EGS.Gather_FolerPath.Value);
            Assert.True((bool)EGS.SkipFirstFlag.Value);
            Assert.Equal(new[] { Path.Combine(m_srTemp, "a.txt") }, EGS.GatherFileList);

            // Each bad setting gives its own code: 20 for an empty list path, 19 for a missing
            // list file, 18 for a path containing a NUL character, and, from CheckOutFolder, 21
            // for a missing output folder.
            EGS.Gather_ListPath.Value = "";
            Assert.Equal(20, EGS.GetGatherFileList());
            EGS.Gather_ListPath.Value = Path.Combine(m_srTemp, "none.lst");
            Assert.Equal(19, EGS.GetGatherFileList());
            EGS.Gather_ListPath.Value = "a\0b";
            Assert.Equal(18, EGS.GetGatherFileList());
            EGS.Gather_FolerPath.Value = Path.Combine(m_srTemp, "none");
            Assert.Equal(21, EGS.CheckOutFolder());
        }

        [Fact]
        public void LiveIndicator_CountsUpAndFollowsErrorID()
        {
            // A 50 ms interval lets the counter and the error flag change well within the polling
            // windows below.
            ServiceLiveIndicatorTimer timer = new ServiceLiveIndicatorTimer(EGS, 50);
            EGS.ErrorID.Value = 5u;
            timer.RefleshStart();
            try
            {
                object live = null;
                // EgTagRead returns the tag object as stored, so the cast works only if Live is
                // written as a uint; a value of 2 or more shows that it is counting up.
                Assert.True(fnWait(() => EGS.EGAPI.EgTagRead("SERVICE.EgMGather.Live", ref live, false) == 0 && (uint)live >= 2, 10));
                // ServiceIndError is expected to follow ErrorID both ways: set while ErrorID is 5,
                // and cleared once it is 0.
                Assert.True(fnWait(() => (bool)EGS.ServiceIndError.Value, 10));
                EGS.ErrorID.Value = 0u;
                Assert.True(fnWait(() => !(bool)EGS.ServiceIndError.Value, 10));
            }
            finally
            {
                // The timer is stopped in finally so it does not keep writing tags during later
                // tests.
                timer.RefleshStop();
            }
        }
    }
}
