/*
 * Tests the IxnetroGather program by starting its executable from the test output folder as a
 * child process, the way a user would. Each test then checks what the run leaves behind: the zip
 * and its entry names, result.csv, the messages on standard output, and the IxnetroGather_*.log
 * files. Each test instance builds its own temp folder with a small tree under src and an empty
 * out folder. That folder serves as the working folder and, unless a test turns it off, as TEMP,
 * and Dispose deletes the whole tree. Only the default-path test writes into the program folder,
 * and it cleans up there itself. LogSave is the one part tested in-process, through its singleton.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using IxnetroGather;
using Xunit;

namespace EgMaint.Tests
{
    /// <summary>IxnetroGather の試験（利用者と同じくプログラムをプロセスとして起動する）</summary>
    public class IxnetroGatherTests : IDisposable
    {
        /// <summary>試験用一時フォルダ（TEMP・カレントフォルダを兼ねる）</summary>
        private string m_srTemp = Path.Combine(Path.GetTempPath(), "IxnetroGatherTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>出力フォルダ</summary>
        private string m_srOut;

        public IxnetroGatherTests()
        {
            m_srOut = Path.Combine(m_srTemp, "out");
            Directory.CreateDirectory(m_srOut);
            // src/sub is named in the list as a folder, and its c.log must appear in the zip.
            Directory.CreateDirectory(Path.Combine(m_srTemp, "src", "sub"));
            Directory.CreateDirectory(Path.Combine(m_srTemp, "src", "w"));
            File.WriteAllText(Path.Combine(m_srTemp, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(m_srTemp, "src", "sub", "c.log"), "c");
            // src/w holds one .txt and one .log, so the wildcard line can be seen to pick only
            // x.txt.
            File.WriteAllText(Path.Combine(m_srTemp, "src", "w", "x.txt"), "x");
            File.WriteAllText(Path.Combine(m_srTemp, "src", "w", "y.log"), "y");
        }

        public void Dispose()
        {
            Directory.Delete(m_srTemp, true);
        }

        /// <summary>IxnetroGather を起動し、終了を待って標準出力を返す</summary>
        /// <param name="boTemp">環境変数TEMPを設定するか</param>
        /// <param name="args">起動引数</param>
        private string fnRun(bool boTemp, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "IxnetroGather"));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = m_srTemp;
            // TEMP is first removed from the copied environment, so with boTemp false the child
            // has no TEMP at all, as Errors_MessageLogAndNoZip needs.
            psi.Environment.Remove("TEMP");
            if (boTemp)
            {
                psi.Environment["TEMP"] = m_srTemp;
            }
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }

            using (Process proc = Process.Start(psi))
            {
                // Standard output is read to its end before WaitForExit; waiting first could block
                // forever once the child fills the pipe buffer.
                string srOut = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return srOut;
            }
        }

        /// <summary>リストファイルを作成してパスを返す</summary>
        private string fnWriteList(params string[] lines)
        {
            string srList = Path.Combine(m_srTemp, "list.lst");
            File.WriteAllLines(srList, lines);
            return srList;
        }

        /// <summary>zip内のエントリ名（作業フォルダ直下からの相対）</summary>
        private string fnEntry(params string[] names)
        {
            // Zip entry names are the absolute source paths with ':' dropped, the leading
            // separator trimmed and '/' separators. For example, a temp folder
            // /tmp/IxnetroGatherTests_x gives tmp/IxnetroGatherTests_x/src/a.txt.
            string srRoot = m_srTemp.Replace(":", "").TrimStart(Path.DirectorySeparatorChar);
            return Path.Combine(srRoot, Path.Combine(names)).Replace('\\', '/');
        }

        [Fact]
        public void Gather_ZipsListedPathsAndWritesResult()
        {
            string srSrc = Path.Combine(m_srTemp, "src");
            // sub is given with a trailing separator, *.txt must take x.txt but not y.log, and
            // none.txt does not exist. The comment and blank lines must produce no result row.
            string srList = fnWriteList(
                "# コメント",
                "",
                Path.Combine(srSrc, "a.txt"),
                Path.Combine(srSrc, "sub") + Path.DirectorySeparatorChar,
                Path.Combine(srSrc, "w", "*.txt"),
                Path.Combine(srSrc, "none.txt"));

            // -s names the list, -d the output folder and -f the zip name, as the paths checked
            // below show.
            string srStdout = fnRun(true, "-s=" + srList, "-d=" + m_srOut, "-f=g.zip");

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(m_srOut, "g.zip")))
            {
                Assert.Equal(
                    new[] { fnEntry("src", "a.txt"), fnEntry("src", "sub", "c.log"), fnEntry("src", "w", "x.txt") }.OrderBy(s => s),
                    zip.Entries.Select(e => e.FullName).OrderBy(s => s));
            }
            // result.csv holds a header and one row per path line, 5 lines here; a missing path is
            // marked failure, with (not found path) in place of a destination.
            string[] result = File.ReadAllLines(Path.Combine(m_srOut, "result.csv"));
            Assert.Equal("SourcePath,Result,DestinationPath", result[0]);
            Assert.Equal(5, result.Length);
            Assert.StartsWith(Path.Combine(srSrc, "a.txt") + ",success,", result[1]);
            Assert.StartsWith(Path.Combine(srSrc, "sub") + ",success,", result[2]);
            Assert.StartsWith(Path.Combine(srSrc, "w", "*.txt") + ",success,", result[3]);
            Assert.Equal(Path.Combine(srSrc, "none.txt") + ",failure,(not found path)", result[4]);
            Assert.Contains("収集対象ファイルがないため、除外します。", srStdout);
            // No archive_* work folder may remain in TEMP once the program has exited.
            Assert.Empty(Directory.GetDirectories(m_srTemp, "archive_*"));
        }

        [Fact]
        public void Defaults_ListBesideProgramAndTimeNamedZipInProgramFolder()
        {
            string srDir = AppContext.BaseDirectory;
            string srList = Path.Combine(srDir, "IxnetroGather.lst");
            // Zips already in the program folder are recorded first, so only the one made by this
            // run is checked and deleted.
            string[] before = Directory.GetFiles(srDir, "*_GATHER.zip");
            File.WriteAllText(srList, Path.Combine(m_srTemp, "src", "a.txt"));
            try
            {
                // With no arguments, IxnetroGather.lst beside the program is read, and the zip and
                // result.csv are expected in the program folder.
                fnRun(true);

                string[] zips = Directory.GetFiles(srDir, "*_GATHER.zip").Except(before).ToArray();
                Assert.Single(zips);
                // The expected name is 14 digits followed by _GATHER.zip.
                Assert.Matches(new Regex(@"^\d{14}_GATHER\.zip$"), Path.GetFileName(zips[0]));
                using (ZipArchive zip = ZipFile.OpenRead(zips[0]))
                {
                    Assert.Equal(fnEntry("src", "a.txt"), Assert.Single(zip.Entries).FullName);
                }
                Assert.True(File.Exists(Path.Combine(srDir, "result.csv")));
            }
            finally
            {
                // The program folder outlives this test, so the list, result.csv and any new zip
                // are removed here even when an assert fails.
                File.Delete(srList);
                File.Delete(Path.Combine(srDir, "result.csv"));
                foreach (string srZip in Directory.GetFiles(srDir, "*_GATHER.zip").Except(before))
                {
                    File.Delete(srZip);
                }
            }
        }

        [Fact]
        public void ExistingZip_RefusedWithoutOverwriteAndReplacedWithIt()
        {
            string srList = fnWriteList(Path.Combine(m_srTemp, "src", "a.txt"));
            string srZip = Path.Combine(m_srOut, "g.zip");
            File.WriteAllText(srZip, "old");

            // Without -o the existing g.zip keeps its "old" text and a message is printed; with -o
            // it is replaced by a real archive.
            string srStdout = fnRun(true, "-s=" + srList, "-d=" + m_srOut, "-f=g.zip");
            Assert.Contains("既にアーカイブファイルが存在します。", srStdout);
            Assert.Equal("old", File.ReadAllText(srZip));

            fnRun(true, "-s=" + srList, "-d=" + m_srOut, "-f=g.zip", "-o");
            using (ZipArchive zip = ZipFile.OpenRead(srZip))
            {
                Assert.Equal(fnEntry("src", "a.txt"), Assert.Single(zip.Entries).FullName);
            }
        }

        [Fact]
        public void Errors_MessageLogAndNoZip()
        {
            string srA = Path.Combine(m_srTemp, "src", "a.txt");

            // Three failing runs: a list that does not exist, a list with only a comment and a
            // blank line, and a run with no TEMP.
            Assert.Contains("リストファイルが存在しません。", fnRun(true, "-s=" + Path.Combine(m_srTemp, "none.lst"), "-d=" + m_srOut, "-f=g.zip"));
            Assert.Contains("アーカイブ対象フォルダ・ファイルが設定されていません。", fnRun(true, "-s=" + fnWriteList("# コメント", ""), "-d=" + m_srOut, "-f=g.zip"));
            Assert.Contains("環境変数[TEMP]が登録されていません", fnRun(false, "-s=" + fnWriteList(srA), "-d=" + m_srOut, "-f=g.zip"));

            // None of the three may leave any file, zip or result.csv, in the output folder.
            Assert.Empty(Directory.GetFiles(m_srOut));
            // Log files are read from m_srTemp, the working folder of all three runs, and together
            // must hold exactly three ERR lines.
            string[] log = Directory.GetFiles(m_srTemp, "IxnetroGather_*.log").SelectMany(File.ReadAllLines).ToArray();
            Assert.Equal(3, log.Count(s => s.Contains(",ERR,")));
        }

        [Fact]
        public void LogSave_FiltersLevelsAndStartsNextFileWhenFull()
        {
            LogSave log = LogSave.GetInstance();
            // The level mask is INF | ERR and the last argument allows 2 lines per file, so the
            // third written line starts the file Test_<day>(1).log.
            log.Init("Test", m_srTemp, LogSave.INF | LogSave.ERR, 2);

            // A level outside the mask is not written and gives 2, while written lines give 0.
            Assert.Equal(2, log.LogOutput(LogSave.DBG1, 0, "出力しない"));
            Assert.Equal(0, log.LogOutput(LogSave.INF, 0, "1行目"));
            Assert.Equal(0, log.LogOutput(LogSave.ERR, 0, "2行目"));
            Assert.Equal(0, log.LogOutput(LogSave.INF, 0, "3行目"));

            // Each line carries the level name and the code as four hex digits, so level INF with
            // code 0 and text 1行目 gives ",INF,0x0000,1行目".
            string srDay = DateTime.Now.ToString("yyyyMMdd");
            string[] first = File.ReadAllLines(Path.Combine(m_srTemp, "Test_" + srDay + ".log"));
            string[] second = File.ReadAllLines(Path.Combine(m_srTemp, "Test_" + srDay + "(1).log"));
            Assert.Equal(2, first.Length);
            Assert.Contains(",INF,0x0000,1行目", first[0]);
            Assert.Contains(",ERR,0x0000,2行目", first[1]);
            Assert.Contains(",INF,0x0000,3行目", Assert.Single(second));
        }
    }
}
