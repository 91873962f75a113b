/*
 * Extracts zip archives to disk through three UnZip overloads, each reading entries from a
 * ZipInputStream opened with the given password and copying each file entry in 2048-byte chunks.
 * All three turn the target directory into forward-slash form, lowercase entry folder and file
 * names in the output path, and drop any entry whose resolved path falls outside the target, using
 * IsInsideDirectory. One overload writes only entries named in a set, one writes every entry, and
 * the third strips a version segment, taken from the archive's file name, from output paths, skips
 * .meta files and then calls a callback. Each returns false as soon as writing a file throws,
 * keeping files already written, and true after the last entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
public class ZipHelper_UnZip
{

    /// <summary>
    /// 解压功能(解压压缩文件到指定目录)
    /// </summary>
    /// <param name="zipedFile">压缩文件</param>
    /// <param name="strDirectory">解压目录</param>
    /// <param name="password">压缩密码</param>
    /// <param name="overWrite">是否覆盖已存在的文件</param>
    public static bool UnZip(string zipedFile, string strDirectory, HashSet<string> fileLists, string password, bool overWrite)
    {

        // An empty directory means the process's current directory; then a backslash is appended
        // when missing and every backslash becomes '/', e.g. "C:\out" becomes "C:/out/".
        if (strDirectory == string.Empty)
            strDirectory = Directory.GetCurrentDirectory();
        if (!strDirectory.EndsWith("\\"))
            strDirectory = strDirectory + "\\";
        strDirectory = strDirectory.Replace("\\", "/");

        using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipedFile)))
        {

            s.Password = password;
            ZipEntry theEntry;

            while ((theEntry = s.GetNextEntry()) != null)
            {

                string directoryName = string.Empty;
                string pathToZip = theEntry.Name;

                // Path.GetDirectoryName gives the entry's folder, e.g. "Data/Cfg/A.txt" gives
                // "Data/Cfg" (with backslashes on Windows); the appended backslash becomes '/',
                // and after lowering the result is "data/cfg/". A top-level entry has an empty
                // folder and ends up as "/".
                if (pathToZip != string.Empty)
                    directoryName = Path.GetDirectoryName(pathToZip) + "\\";//取出文件夹名


                directoryName = directoryName.Replace("\\", "/");
                directoryName = directoryName.ToLower();
                // Clears the lone "/" from a top-level entry so its output path is just the target
                // directory plus the file name.
                if (directoryName == "/")
                    directoryName = string.Empty;


                string fileName = Path.GetFileName(pathToZip);//取出文件名

                // Skips entries such as "../x.txt" whose full path resolves outside the target
                // directory, before any folder is created for them.
                if (!IsInsideDirectory(strDirectory, strDirectory + directoryName + fileName.ToLower()))
                    continue;

                // Runs for every entry that passes the containment check, so folders are made even
                // for entries the name set later skips; an entry ending in '/' has an empty file
                // name and only produces its folder.
                Directory.CreateDirectory(strDirectory + directoryName);
                if (fileName != String.Empty)
                {
                    string tmpFileName = strDirectory + directoryName + fileName.ToLower();
                    try
                    {
                        // The set is matched against the lowercased folder plus the file name in
                        // its original case, e.g. "data/cfg/A.txt"; continue inside the try just
                        // moves on to the next entry.
                        if (!fileLists.Contains(directoryName + fileName))
                        {
                            continue;
                        }

                        // A file is written when it does not exist yet, or exists and overWrite is
                        // true; otherwise the entry's data is not read here.
                        if ((File.Exists(tmpFileName) && overWrite) || (!File.Exists(tmpFileName)))//第一次解压 或者 覆盖
                        {
                            if (File.Exists(tmpFileName))
                            {
                                File.Delete(tmpFileName);
                            }
                            using (FileStream streamWriter = File.Create(tmpFileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // ZipInputStream.Read returns bytes of the current entry only
                                    // and 0 once that entry is exhausted, which ends the copy.
                                    size = s.Read(data, 0, data.Length);

                                    if (size > 0)
                                        streamWriter.Write(data, 0, size);//写文件
                                    else
                                        break;
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception while writing any one file aborts the whole extraction with
                        // false; files already written stay on disk, and exceptions outside this
                        // try, such as opening the archive or reading an entry header, reach the
                        // caller.
                        return false;
                    }
                }
            }
            s.Close();
        }
        // Reached only after GetNextEntry returns null, meaning every entry was written or
        // skipped.
        return true;
    }


    /// <summary>
    /// Same extraction as the set-filtered overload, but every entry that passes the containment
    /// check is written.
    /// </summary>
    public static bool UnZip(string zipedFile, string strDirectory, string password, bool overWrite)
    {

        if (strDirectory == string.Empty)
            strDirectory = Directory.GetCurrentDirectory();
        if (!strDirectory.EndsWith("\\"))
            strDirectory = strDirectory + "\\";
        strDirectory = strDirectory.Replace("\\", "/");

        using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipedFile)))
        {

            s.Password = password;
            ZipEntry theEntry;

            while ((theEntry = s.GetNextEntry()) != null)
            {

                string directoryName = string.Empty;
                string pathToZip = theEntry.Name;

                if (pathToZip != string.Empty)
                    directoryName = Path.GetDirectoryName(pathToZip) + "\\";//取出文件夹名


                // There is no reset of a lone "/" here, so a top-level "A.txt" with target
                // "C:/out/" goes to "C:/out//a.txt".
                directoryName = directoryName.Replace("\\", "/");
                directoryName = directoryName.ToLower();

                string fileName = Path.GetFileName(pathToZip);//取出文件名

                if (!IsInsideDirectory(strDirectory, strDirectory + directoryName + fileName.ToLower()))
                    continue;

                Directory.CreateDirectory(strDirectory + directoryName);
                if (fileName != String.Empty)
                {
                    string tmpFileName = strDirectory + directoryName + fileName.ToLower();
                    try
                    {
                        if ((File.Exists(tmpFileName) && overWrite) || (!File.Exists(tmpFileName)))//第一次解压 或者 覆盖
                        {
                            if (File.Exists(tmpFileName))
                            {
                                File.Delete(tmpFileName);
                            }
                            using (FileStream streamWriter = File.Create(tmpFileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);

                                    if (size > 0)
                                        streamWriter.Write(data, 0, size);//写文件
                                    else
                                        break;
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
            }
            s.Close();
        }
        return true;
    }





    /// <summary>
    /// 解压功能(解压压缩文件到指定目录)
    /// </summary>
    /// <param name="zipedFile">压缩文件</param>
    /// <param name="strDirectory">解压目录</param>
    /// <param name="password">压缩密码</param>
    /// <param name="overWrite">是否覆盖已存在的文件</param>
    public static bool UnZip(string zipedFile, string strDirectory, HashSet<string> fileLists, string password, bool overWrite, Action<HashSet<string>> callback)
    {
        Debug.Log("zipedFile:" + zipedFile + "&strDirectory:" + strDirectory);
        if (strDirectory == string.Empty)
            strDirectory = Directory.GetCurrentDirectory();
        if (!strDirectory.EndsWith("\\"))
            strDirectory = strDirectory + "\\";
        strDirectory = strDirectory.Replace("\\", "/");
        // The version comes from the archive name without extension: the text between the first
        // '&' and any second one, e.g. "res&1.2.3.zip" gives "1.2.3", or the whole name when there
        // is no '&', e.g. "1.2.3.zip" gives "1.2.3".
        var fileNameNoExten = Path.GetFileNameWithoutExtension(zipedFile);
        string Version = string.Empty;
        if (fileNameNoExten.IndexOf("&") != -1)
        {
            string[] TmpStr = fileNameNoExten.Split('&');
            Version = TmpStr[1];
        }
        else
        {
            Version = fileNameNoExten;
        }
        using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipedFile)))
        {

            s.Password = password;
            ZipEntry theEntry;

            while ((theEntry = s.GetNextEntry()) != null)
            {

                string directoryName = string.Empty;
                string pathToZip = theEntry.Name;

                if (pathToZip != string.Empty)
                    directoryName = Path.GetDirectoryName(pathToZip) + "\\";//取出文件夹名


                directoryName = directoryName.Replace("\\", "/");
                directoryName = directoryName.ToLower();
                if (directoryName == "/")
                    directoryName = string.Empty;
                string fileName = Path.GetFileName(pathToZip);//取出文件名
                
                // .meta entries are skipped before any folder is created for them.
                if (fileName.EndsWith(".meta"))
                {
                    continue;
                }
                // Every occurrence of "/" + Version is removed from the target, so with target
                // "C:/res/1.2.3/" and version "1.2.3" files land under "C:/res/"; the containment
                // check uses that stripped directory.
                string path = strDirectory.Replace("/" + Version, string.Empty) + directoryName;
                if (!IsInsideDirectory(strDirectory.Replace("/" + Version, string.Empty), (path + fileName.ToLower()).Replace("/" + Version, string.Empty)))
                {
                    continue;
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (fileName != String.Empty)
                {
                    string tmpFileName = path + fileName.ToLower();
                    try
                    {
                        // The removal is repeated on the full file path so a version segment
                        // inside the entry's own folder goes too, e.g. entry "1.2.3/UI/A.png" ends
                        // at "C:/res/ui/a.png", while the folder created above was
                        // "C:/res/1.2.3/ui/".
                        tmpFileName = tmpFileName.Replace("/" + Version, string.Empty);
                        if ((File.Exists(tmpFileName) && overWrite) || (!File.Exists(tmpFileName)))//第一次解压 或者 覆盖
                        {
                            // Because the stripped path can name a different folder from the one
                            // created above, its parent folder is created here as well.
                            string DirPath = tmpFileName.Substring(0, tmpFileName.LastIndexOf('/'));
                            if (!Directory.Exists(DirPath))
                            {
                                Directory.CreateDirectory(DirPath);
                            }
                            if (File.Exists(tmpFileName))
                            {
                                File.Delete(tmpFileName);
                            }
                            using (FileStream streamWriter = File.Create(tmpFileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);

                                    if (size > 0)
                                        streamWriter.Write(data, 0, size);//写文件
                                    else
                                        break;
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
            }
            s.Close();
        }    
        // The set is passed to the callback unchanged, since this overload does not filter by it,
        // and the callback runs only when no file write threw.
        if(callback!=null)
            callback(fileLists);
        return true;
    }

    /// <summary>
    /// Both paths go through Path.GetFullPath, which resolves relative parts and ".." segments, and
    /// are compared as forward-slash strings ending in '/'. The trailing slash on both sides lets a
    /// path equal to the base pass and keeps "C:/outside/x" from matching base "C:/out/"; the
    /// ordinal comparison treats any difference in letter case as outside.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string targetPath)
    {
        string basePath = Path.GetFullPath(baseDirectory).Replace("\\", "/");
        if (!basePath.EndsWith("/"))
            basePath = basePath + "/";
        string fullPath = Path.GetFullPath(targetPath).Replace("\\", "/").TrimEnd('/') + "/";
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }


}
