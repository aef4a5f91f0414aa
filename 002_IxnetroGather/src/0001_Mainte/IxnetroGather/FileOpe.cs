/*
 * Holds the file-system helpers the gatherer needs: a path classification enum, delete operations
 * that first clear read-only flags, recursive copy with a file pattern, file copy that creates its
 * target folder, and building a time-stamped file name. Every method is static and works only on
 * the paths it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxnetroGather
{
    /// <summary>ファイル操作</summary>
    public class FileOpe
    {
        #region 種類
        /// <summary>パスの種類</summary>
        public enum PathType
        {
            /// <summary>種類無し</summary>
            None,

            /// <summary>ファイル</summary>
            File,

            /// <summary>ディレクトリ</summary>
            Directory,
        };
        #endregion

        #region スタティックメソッド

        /// <summary>
        /// ファイルを削除する。
        /// </summary>
        /// <param name="srFile">ファイル名称</param>
        public static void fnDeleteFile(string srFile)
        {
            // The read-only flag is cleared before the delete, because FileInfo.Delete fails on a
            // read-only file.
            FileInfo fi = new FileInfo(srFile);
            fnRemoveFileAttr(fi);
            fi.Delete();
        }


        /// <summary>
        /// ファイルの属性を消す
        /// </summary>
        /// <param name="clFileInfo">FileInfoクラス</param>
        public static void fnRemoveFileAttr(FileInfo clFileInfo)
        {

            if ((clFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // This replaces all of the file's attributes with Normal, not just the read-only
                // bit.
                clFileInfo.Attributes = FileAttributes.Normal;
            }
        }


        /// <summary>
        /// ディレクトリを削除する
        /// </summary>
        /// <param name="srDir">ディレクトリ名称</param>
        public static void fnDeleteDir(string srDir)
        {
            // The whole tree is made writable first so the recursive delete is not stopped by
            // read-only files or folders.
            DirectoryInfo di = new DirectoryInfo(srDir);
            fnRemoveDirAttr(di);
            di.Delete(true);
        }


        /// <summary>
        /// ディレクトリの属性を消す
        /// </summary>
        /// <param name="clDirInfo">DirectoryInfoクラス</param>
        public static void fnRemoveDirAttr(DirectoryInfo clDirInfo)
        {

            // This checks the folder itself, then every file, then recurses into each subfolder.
            if ((clDirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                clDirInfo.Attributes = FileAttributes.Normal;
            }

            FileInfo[] fsInfos = clDirInfo.GetFiles();
            foreach (var fsInfo in fsInfos)
            {
                fnRemoveFileAttr(fsInfo);
            }

            DirectoryInfo[] dsInfos = clDirInfo.GetDirectories();
            foreach (var dsInfo in dsInfos)
            {
                fnRemoveDirAttr(dsInfo);
            }
        }

        /// <summary>ディレクトリコピー</summary>
        /// <param name="srSrc">元格納先パス</param>
        /// <param name="srDst">先格納先パス</param>
        /// <param name="srPattern">複数コピー条件</param>
        public static void fnCopyDir(string srSrc, string srDst, string srPattern)
        {
            bool boDirCreate = false;

            DirectoryInfo diSrc = new DirectoryInfo(srSrc);

            // コピー元のディレクトリにあるすべてのファイルに対して実行
            foreach (FileInfo fiSrc in diSrc.GetFiles(srPattern))
            {
                string srFile = System.IO.Path.Combine(srDst, fiSrc.Name);
                // The target folder is created only when the first matching file is found, so a
                // folder with no matches produces no empty folder.
                if (false == boDirCreate)
                {
                    if (!System.IO.Directory.Exists(srDst))
                    {
                        System.IO.Directory.CreateDirectory(srDst);
                    }
                    boDirCreate = true;
                }
                // The true argument overwrites a file of the same name already in the target.
                fiSrc.CopyTo(srFile, true);
            }

            // コピー元のディレクトリにあるすべてのディレクトリに対して実行
            foreach (DirectoryInfo diSrcSub in diSrc.GetDirectories())
            {
                string srSub = System.IO.Path.Combine(srDst, diSrcSub.Name);

                //サブディレクトリ以下をコピー
                fnCopyDir(diSrcSub.FullName, srSub, srPattern);
            }
        }


        /// <summary>ファイルコピー</summary>
        /// <param name="srSrc">元格納先パス</param>
        /// <param name="srDst">先格納先パス</param>
        public static void fnCopyFile(string srSrc, string srDst)
        {
            string srDir = System.IO.Path.GetDirectoryName(srDst);
            // Missing parent folders of the target are created before the copy.
            if (!System.IO.Directory.Exists(srDir))
            {
                System.IO.Directory.CreateDirectory(srDir);
            }

            System.IO.File.Copy(srSrc, srDst, true);
        }

        /// <summary>
        /// ファイル名に現在日時（yyyyMMddHHmmss）を付与
        /// </summary>
        /// <param name="srFile">ファイルパス</param>
        public static void fnRenameFile(ref string srFile)
        {
            // Only the new name is computed; nothing on disk is renamed.
            DateTime time = DateTime.Now;

            string srDir = System.IO.Path.GetDirectoryName(srFile);
            string srTarget = System.IO.Path.GetFileNameWithoutExtension(srFile);
            string srExt = System.IO.Path.GetExtension(srFile);

            // For example, "logs\app.log" becomes "logs\app_yyyyMMddHHmmss.log" in local time.
            srTarget += "_" + time.ToString("yyyyMMddHHmmss");
            srTarget += srExt;

            srFile = System.IO.Path.Combine(srDir, srTarget);
        }

        #endregion スタティックメソッド
    }
}
