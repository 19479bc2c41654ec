/*
 * Packs folders into zip archives and unpacks them, mostly through SharpZipLib streams, plus two
 * static wrappers around native library entry points. CompressDirectory recurses through
 * subfolders and keeps relative paths. ZipFileDirectory, ZipFileDir and ZipFileDirQuickly store
 * only the files lying directly inside the folder, with flat names. Extract, unshfkZipFile and
 * unZipFile read an archive entry by entry, skip any entry whose target lies outside the
 * destination, create folders, and stream each file out in fixed-size chunks. RsaPassword is the
 * one password applied whenever a caller passes true for the password switch.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace IxteRix.Common
{
    public class FolderZip
    {
		/// <summary>
		/// Native entry point. Its int result is interpreted by zipfile below.
		/// </summary>
		[DllImport("zipunzipdll.dll", EntryPoint = "zipShenBao")]
        public static extern int zipShenBao(string m_source_path, String m_zipfile);
        
        [DllImport("zipunzipdll1.dll", EntryPoint = "unzipShBZip")]
        public static extern int unzipShBZip(String m_zipfile, string m_source_path);

        /// <summary>
        /// Writes every file and subfolder under dirPath into a new archive at fileName,
        /// overwriting any existing file. level goes to SetLevel, which accepts 0 (stored) to 9
        /// (best). The single buffer is reused for every file in the recursion, so bufferSize only
        /// sets the chunk size.
        /// </summary>
        public void CompressDirectory(string dirPath, string fileName, int level, int bufferSize = 4096)
        {
            byte[] buffer = new byte[bufferSize];

            using (ZipOutputStream s = new ZipOutputStream(File.Create(fileName)))
            {
                s.SetLevel(level);
                // Passing dirPath as both root and current path gives top-level entries no folder
                // prefix.
                CompressDirectory(dirPath, dirPath, s, buffer);
                // Finish writes the archive's central directory, without which the file is not a
                // readable zip.
                s.Finish();
                s.Close();
            }

        }
        /// <summary>
        /// root stays fixed while path descends, so removing root's text leaves each name relative
        /// to the archive. Example: root C:\d, path C:\d\sub and file x.txt give entry sub/x.txt.
        /// </summary>
        private void CompressDirectory(string root, string path, ZipOutputStream s, byte[] buffer)   //具体的压缩过程
        {
            string[] files = Directory.GetFiles(path);
            string[] folders = Directory.GetDirectories(path);

            // Replace strips every occurrence of root's text, not only the leading one. Entry names
            // use "/" and do not start with one.
            string path2 = path.Replace(root, "").Replace(@"\", @"/").TrimStart('/');
            if (path2 != "")
                path2 = path2.Replace(@"//", @"/") + @"/";

            foreach (string file in files)
            {
                ZipEntry entry = new ZipEntry(path2 + Path.GetFileName(file));
                // Entries get the time of compression, not the file's own timestamp.
                entry.DateTime = DateTime.Now;
                s.PutNextEntry(entry);
                using (FileStream fs = File.OpenRead(file))
                {
                    int size;
                    // Copies chunks until Read returns 0. The last pass writes zero bytes, which
                    // adds nothing to the entry.
                    do
                    {
                        size = fs.Read(buffer, 0, buffer.Length);
                        s.Write(buffer, 0, size);
                    }
                    while (size > 0);
                }
            }
            foreach (string folder in folders)
            {
                // The folder entry, ending in /, is added before its contents, so empty folders
                // also appear in the archive.
                ZipEntry entry = new ZipEntry(folder.Replace(root, "").Replace(@"\", @"/").TrimStart('/').Replace(@"//", @"/") + @"/");
                s.PutNextEntry(entry);
                CompressDirectory(root, folder, s, buffer);
            }
        }

        /// <summary>
        /// True when path, made absolute, lies under baseDir. The appended separator stops a
        /// sibling such as C:\outer from matching a base of C:\out. The comparison ignores case.
        /// </summary>
        private static bool IsWithin(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unpacks every entry of zipFilePath under extractPath, creating folders as needed and
        /// overwriting existing files. No password is set on the stream.
        /// </summary>
        public void Extract(string zipFilePath, string extractPath, int bufferSize = 4096)
        {
            // Makes sure a separator follows extractPath before entry names are appended to it.
            extractPath = extractPath.TrimEnd('/')+@"//";

            byte[] buffer = new byte[bufferSize];
            int size;
            using (ZipInputStream input = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                ZipEntry entry;
                while ((entry = input.GetNextEntry()) != null)
                {
                    // An entry whose resolved path leaves extractPath, for example through ..
                    // segments, is skipped without error.
                    if (!IsWithin(extractPath, extractPath + entry.Name))
                        continue;
                    string path = Path.GetDirectoryName(entry.Name);
                    string name = Path.GetFileName(entry.Name);
                    if(path.Length > 0)
                    {
                        Directory.CreateDirectory(extractPath + path);
                    }
                    // Folder entries have an empty file name, so for them only the directory above
                    // gets created.
                    if (name != string.Empty)
                    {
                        using (FileStream fileStream = File.Create(extractPath + entry.Name.Replace(@"/", @"//")))
                        {
                            while(true)
                            {
                                // Read returns only the current entry's data and 0 at its end, so
                                // each file receives exactly its own bytes.
                                size = input.Read(buffer, 0, buffer.Length);
                                if(size > 0)
                                {
                                    fileStream.Write(buffer, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 压缩文件夹及其文件夹下的所有文件夹和档案，不包含指定文件夹
        /// </summary>
        /// <param name="strDirectory">想要压缩的文件夹</param>
        /// <param name="zipedFile">压缩生成的*.zip文档</param>
        public void ZipFileDirectory(string strDirectory, string zipedFile)
        {
            using (FileStream ZipFile = File.Create(zipedFile))
            {
                using (ZipOutputStream s = new ZipOutputStream(ZipFile))
                {
                    // An empty parentPath gives entries no folder prefix. Only the files directly
                    // inside strDirectory are added.
                    ZipStep(strDirectory, s, "");
                }
            }

        }

        /// <summary>
        /// 压缩文件夹及其文件夹下的所有文件夹和档案，不包含指定文件夹
        /// </summary>
        /// <param name="strDirectory">想要压缩的文件夹的路径</param>
        /// <param name="s">压缩输出流（在递归过程中用到）</param>
        /// <param name="parentPath">原始档案或文件夹的父路径（将该路径从档案和文件夹的路径中去除剩下的是档案或文件夹的相</param>
        private void ZipStep(string strDirectory, ZipOutputStream s, string parentPath)
        {
            if (strDirectory[strDirectory.Length - 1] != Path.DirectorySeparatorChar) strDirectory += Path.DirectorySeparatorChar;  //判断是否是"\"结尾，如果不是，则添加"\"  

            foreach (string file in Directory.GetFileSystemEntries(strDirectory))
            {
                //如果是文件夹，则跳过
                if (Directory.Exists(file))
                {
                    continue;
                }
                else
                {
                    //如果不是文件夹，那么则需要进行压缩
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // Each file is loaded whole into memory, and entry.Size is set from its
                        // length before PutNextEntry.
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        // The entry name is parentPath followed by the text after the last
                        // backslash, which is the bare file name.
                        ZipEntry entry = new ZipEntry(parentPath + file.Substring(file.LastIndexOf("\\") + 1));
                        entry.DateTime = DateTime.Now;
                        entry.Size = fs.Length;
                        fs.Close();
                        s.PutNextEntry(entry);
                        s.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 压缩文件夹及其文件夹下的所有文件，但忽略所有文件夹
        /// </summary>
        /// <param name="strDirectory">待压缩的文件夹</param>
        /// <param name="zipedFile">压缩生成的*.zip文档</param>
        public void ZipFileDir(string strDirectory, string zipedFile, bool type)
        {
            // Returns without creating an archive when the folder is missing, zipedFile is blank,
            // or the folder holds no files.
            if (!Directory.Exists(strDirectory) || string.IsNullOrWhiteSpace(zipedFile)) return;

            //取得文件夹下辖的所有文件到filenames
            String[] filenames = Directory.GetFiles(strDirectory);

            if (filenames == null || filenames.Length == 0) return;
            using (FileStream ZipFile = File.Create(zipedFile))
            {
                using (ZipOutputStream s = new ZipOutputStream(ZipFile))
                {
                    // When type is true, entries are encrypted with RsaPassword, and readers must
                    // supply the same password.
                    if(type)
                    {
                        s.Password = RsaPassword;
                    }
                    ZipStep(filenames, s);
                }
            }

        }

        public void ZipFileDirQuickly(string strDirectory, string zipedFile, bool type)
        {
            if (!Directory.Exists(strDirectory) || string.IsNullOrWhiteSpace(zipedFile)) return;
            FastZip fz = new FastZip();
            if (type)
            {
                fz.Password = RsaPassword;
            }
            // recurse is false and there is no filter, so only files directly inside strDirectory
            // are added.
            fz.CreateZip(zipedFile, strDirectory, false, null);
        }

        /// <summary>
        /// 压缩指定文件夹下的所有文件
        /// </summary>
        /// <param name="filenames">待压缩的文件名</param>
        /// <param name="s">压缩输出流</param>
        private void ZipStep(string[] filenames, ZipOutputStream s)
        {
            foreach (string file in filenames)
            {
                //打开压缩文件
                using (FileStream fs = File.OpenRead(file))
                {
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    // Entries are stored flat under the bare file name taken after the last
                    // backslash.
                    ZipEntry entry = new ZipEntry(file.Substring(file.LastIndexOf("\\") + 1));
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();
                    s.PutNextEntry(entry);
                    s.Write(buffer, 0, buffer.Length);
                }
            }
        }

        /// <summary>
        /// 压缩文件夹及其文件夹下的所有文件，但忽略所有文件夹
        /// </summary>
        /// <param name="filepath">待压缩的文件夹</param>
        /// <param name="zipfilename">压缩生成的*.zip文档</param>
        public static bool zipfile(string filepath, string zipfilename)
        {
            try
            {
                // Returns false when the native call returns 0 or -256, or when it throws (for
                // example, if the library cannot be loaded). Every other result gives true.
                int error = zipShenBao(filepath, zipfilename);
                if (error == 0 || error == -256)
                {
                    return false;
                }
                else
                { return true; }
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public static bool unzipfile(string zipfile, string unziptopath)
        {
            try
            {
                // Uses the same mapping as zipfile: 0, -256 or an exception give false, and any
                // other code gives true.
                int error = unzipShBZip(zipfile, unziptopath);
                if (error == 0 || error == -256)
                {
                    return false;
                }
                else
                { return true; }
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed password shared by ZipFileDir, ZipFileDirQuickly, unshfkZipFile and unZipFile
        /// whenever their flag is true.
        /// </summary>
        public static string RsaPassword
        {
            get
            {
                return "ZIP_PASSWORD_PLACEHOLDER";
            }
        }
        /// <summary>
        /// Unpacks TargetFile into fileDir and returns the names of files stored at the archive's
        /// top level. Files inside folders are written to disk but not listed. Spaces around
        /// TargetFile are trimmed, and flag true supplies RsaPassword for encrypted archives.
        /// </summary>
        public static List<string> unshfkZipFile(string TargetFile, string fileDir, bool flag = false)
        {
            List<string> filelist = new List<string>();
            using (var s = new ZipInputStream(File.OpenRead(TargetFile.Trim())))
            {
                if (flag)
                {
                    s.Password = RsaPassword;
                }
                ZipEntry theEntry;
                // rootDir carries over from the previous entry and is reassigned below for each
                // entry that has a file name.
                string rootDir = fileDir;
                string topFolder = "";
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Entries that would land outside fileDir are skipped.
                    if (!IsWithin(fileDir + "\\", fileDir + "\\" + theEntry.Name))
                        continue;
                    // An entry named just / is ignored.
                    if (!"/".Equals(theEntry.Name))
                    {
                        // topFolder is the first folder segment: "a\b" gives "a\" with a trailing
                        // backslash, while "a" stays "a".
                        topFolder = Path.GetDirectoryName(theEntry.Name);
                        if (topFolder.IndexOf("\\") >= 0)
                        {
                            topFolder = topFolder.Substring(0, topFolder.IndexOf("\\") + 1);
                        }
                        // On Windows, GetDirectoryName turns the archive's / separators into \,
                        // which the IndexOf checks depend on.
                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);

                        // Example with fileDir C:\out: entry docs/a.txt creates C:\out\docs and
                        // writes a.txt there, unlisted. Entry r.txt is written under C:\out and
                        // r.txt is added to the list.
                        if (directoryName != "")
                        {
                            rootDir = fileDir + "\\" + directoryName;
                            if (!Directory.Exists(rootDir))
                            {
                                Directory.CreateDirectory(rootDir);
                            }
                        }
                        else if (directoryName == "" && fileName != "")
                        {
                            rootDir = fileDir;
                            filelist.Add(fileName);
                        }
                        else if (directoryName != "" && fileName != "" && directoryName.IndexOf("\\") > 0)
                        {
                            rootDir = fileDir + "\\" + directoryName;
                        }
                        // For a single-level folder topFolder equals directoryName, so this gives
                        // the same folder as above.
                        if (directoryName == topFolder)
                        {
                            rootDir = fileDir + "\\" + topFolder;
                        }
                        // Folder-only entries stop here, after their directory has been created.
                        if (fileName != String.Empty)
                        {
                            using (FileStream streamWriter = File.Create(rootDir + "\\" + fileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                // Copies the current entry in 2048-byte chunks until Read returns
                                // 0.
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                }
                s.Close();
            }
            // The list is empty when the archive has no top-level files.
            return filelist;
        }


        /// <summary>
        /// Follows the same steps as unshfkZipFile: it extracts into fileDir, optionally with
        /// RsaPassword, and returns only top-level file names.
        /// </summary>
        public static List<string> unZipFile(string TargetFile, string fileDir, bool flag = false)
        {
            List<string> filelist = new List<string>();
            using (var s = new ZipInputStream(File.OpenRead(TargetFile.Trim())))
            {
                if(flag)
                {
                    s.Password = RsaPassword;
                }
                ZipEntry theEntry;
                string rootDir = fileDir;
                string topFolder = "";
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (!IsWithin(fileDir + "\\", fileDir + "\\" + theEntry.Name))
                        continue;
                    if (!"/".Equals(theEntry.Name))
                    {
                        topFolder = Path.GetDirectoryName(theEntry.Name);
                        if (topFolder.IndexOf("\\") >= 0)
                        {
                            topFolder = topFolder.Substring(0, topFolder.IndexOf("\\") + 1);
                        }
                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);

                        if (directoryName != "")
                        {
                            rootDir = fileDir + "\\" + directoryName;
                            if (!Directory.Exists(rootDir))
                            {
                                Directory.CreateDirectory(rootDir);
                            }
                        }
                        else if (directoryName == "" && fileName != "") 
                        {
                            rootDir = fileDir; 
                            filelist.Add(fileName);
                        }
                        else if (directoryName != "" && fileName != "" && directoryName.IndexOf("\\") > 0) 
                        {
                            rootDir = fileDir + "\\" + directoryName;
                        }
                        if(directoryName == topFolder) 
                        {
                            rootDir = fileDir + "\\" + topFolder;
                        }
                        if (fileName != String.Empty)
                        {
                            using (FileStream streamWriter = File.Create(rootDir + "\\" + fileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                }
                s.Close();
            }
            return filelist;
        }
    }
}
