/*
 * Reports the caller's own source line number and source file name, both filled in by the compiler
 * through the caller-info attributes, so call sites can pass no arguments and use the results in
 * log text.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxnetroGather
{
    public class CommonFunc
    {
        /// <summary>
        ///  現在行番号の取得
        /// </summary>
        /// <param name="line"></param>
        /// <returns>現在行番号</returns>
        public static UInt16 GetLine([CallerLineNumber] int line = 0)
        {
            UInt16 iResult = 0;

            // The int is turned into text and parsed back as UInt16, so a line number above 65535
            // does not fit and yields 0.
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
        public static string GetFileName([CallerFilePath] string path = "")
        {
            return Path.GetFileName(path);
        }
    }
}
