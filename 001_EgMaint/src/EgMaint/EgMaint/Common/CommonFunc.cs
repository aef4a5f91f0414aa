/*
 * Static helpers for logging and file handling: caller line numbers narrowed to ushort, caller
 * file names, creating a folder only when it is absent, resolving a path to its full form, and a
 * string list that quotes CSV fields. The folder and path helpers report failure through a bool
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;

namespace EgMaint
{
    public class CommonFunc
    {
        #region 共通関数

        /// <summary>
        /// 行情報を返します
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        [SuppressMessage("Usage", "CA2263:適切な API のオーバーロードを優先する", Justification = "<保留中>")] public static ushort GetLine([CallerLineNumber] int line = 0)
        {
            ushort result;
            if (!ushort.TryParse(line.ToString(), out result)) result = 0;
            return result;
        }

        /// <summary>
        /// ファイル名情報を返します
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFileName([CallerFilePath] string path = "")
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// file path作成
        /// 引数1：存在しなかったら作成するフォルダパス
        /// </summary>
        /// <param name="srPath"></param>
        /// <returns></returns>
        public static bool gfMakeFolder(string srPath)
        {
            //判定の方法にDirectoryの代わりにFileを使用するとファイルが無いとエラー

            //指定したパスが存在しない場合作成
            if (Directory.Exists(srPath)) return true;
            // CreateDirectory also creates any missing parent folders, and any exception it throws
            // becomes a false return.
            try
            { Directory.CreateDirectory(srPath); }
            catch (Exception)
            { return false; }

            return true;
        }

        /// <summary>
        /// ファイルパス有効性チェック
        /// </summary>
        /// <param name="srPath"></param>
        /// <returns></returns>
        public static bool fnIsValidPath(ref String srPath)
        {
            bool blIsValid;
            try
            {
                // On success the caller's string is replaced with the absolute path, so a relative
                // path is resolved against the current directory; on failure the string is left
                // unchanged.
                srPath = Path.GetFullPath(srPath);
                blIsValid = true;
            }
            catch
            {
                blIsValid = false;
            }
            return blIsValid;
        }

        /// <summary>
        /// CSVファイル出力制御クラス
        /// </summary>
        public class CsvList<T> : List<string>
        {
            /// <summary>
            /// 指定した項目をコンマ区切りに追加する
            /// </summary>
            /// <param name="item">追加する項目</param>
            public void Add(string item)
            {
                // Embedded quotes are doubled and the field is then wrapped in quotes, so a"b is
                // stored as "a""b". Calls made through a List<string> reference reach the base
                // Add, which stores the item unquoted.
                var tmp = item.Replace("\"", "\"\"");
                base.Add("\"" + tmp + "\"");
            }
        }
        #endregion
    }
}
