/*
 * Downloads a list of files from the first reachable base URL into a folder on a background
 * thread, resuming each one from a .tmp file with HTTP range requests, then merges the bundle
 * manifest text files and unzips the archive. Download probes each base URL with a HEAD request
 * through GetLength until one reports a non-zero size for the first file name. It sums the sizes
 * of all files on that URL into allTotalLength and counts bytes already on disk into
 * allFileLength. Each file is fetched in a retry loop that waits while offline, renames the temp
 * file once it reaches the server size, and gives up after repeated failures. When the counted
 * bytes reach the total, ParseBundleDataCfg fills zipfiles with bundle names whose versions are
 * newer, and the zip is extracted into persistancePath with those names.
 */
using UnityEngine;
using System.IO;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
/// <summary>
/// 从服务器端分块下载文件
/// </summary>
public class MyHttpDownLoad
{
    /// <summary>
    /// Size in bytes of the buffer for each read from the response stream; each filled chunk is
    /// written and flushed before the next read.
    /// </summary>
    private const int BUFFSIZE = 5120;    //默认每次读取字节数

    /// <summary>
    /// Bundle names that ParseBundleDataCfg picks for extraction (new or newer entries from
    /// splitbundledata.txt and zipBundleData.txt), passed to ZipHelper_UnZip.UnZip. It is never
    /// cleared, so names from earlier Download calls on the same instance remain.
    /// </summary>
    HashSet<string> zipfiles = new HashSet<string>();
    /// <summary>
    /// Merged manifest entries built by ParseBundleDataCfg: entries from bundledata.txt are
    /// appended, and newer ones from the split and zip manifests replace them in place.
    /// </summary>
    List<MiracleDownManager.BundleDataInfo> bundleDataInfos = new List<MiracleDownManager.BundleDataInfo>();
    /// <summary>
    /// Cleared on every chunk received and set when an attempt throws, so it reflects the most
    /// recent network attempt.
    /// </summary>
    public bool isNetError = false;
    /// <summary>
    /// Completed fraction from 0 to 1, mirroring process; only this class can set it.
    /// </summary>
    public float progress
    {
        get;
        private set;
    }
    /// <summary>
    /// 校验
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender,
        X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // Registered below as the global ServicePointManager callback, so it decides certificate
        // acceptance for every HttpWebRequest in the process, not just these downloads. It returns
        // true when there are no policy errors, or when no chain status other than
        // RevocationStatusUnknown is present.
        bool isOk = true;
        // A host name mismatch or a missing certificate is rejected at once, without looking at
        // the chain.
        if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
        {
            return false;
        }
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                // An unknown revocation status alone is tolerated; any other status triggers a
                // rebuild of the chain.
                if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    continue;
                }
                // Rebuilds the chain with online revocation checking for every certificate,
                // waiting up to one minute for revocation data. A failed build rejects the
                // certificate and stops the loop, while a successful one moves on to the next
                // status.
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                bool chainIsValid = chain.Build((X509Certificate2)certificate);
                if (!chainIsValid)
                {
                    isOk = false;
                    break;
                }
            }
        }
        return isOk;
    }

    public bool isStop = true;

    /// <summary>
    /// Consecutive failure counts per file URL. The dictionary is static, so every instance and
    /// every Download call shares it. An entry is removed when an attempt finishes without
    /// throwing, or when the retry limit is hit.
    /// </summary>
    private static Dictionary<string, int> tryNumDic = new Dictionary<string, int>();

    /// <summary>
    /// Bytes counted as done: sizes of files already finished, the existing length of temp files,
    /// plus every chunk written. It is compared against allTotalLength to decide whether extraction
    /// runs.
    /// </summary>
    public long allFileLength = 0;//已下载文件大小
    /// <summary>
    /// Sum of the HEAD sizes of all requested files on the chosen base URL.
    /// </summary>
    public long allTotalLength = 0; //文件总大小
    /// <summary>
    /// Target folder for extraction; it must be set before the download finishes, because the
    /// worker reads it when calling UnZip.
    /// </summary>
    public string persistancePath;
    /// <summary>
    /// Same ratio as progress, recomputed after each chunk as allFileLength / allTotalLength.
    /// </summary>
    public float process = 0;
    public Thread thread;

    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="_urls">备选下载地址</param>
    /// <param name="_filedirectory">保存文件路径(带文件名)</param>
    public void Download(List<string> _urls, string _filedirectory, List<string> fileNames, Action<HashSet<string>> callback = null, Action<float> processCallback = null)
    {
        // Returns immediately; all work runs on the worker thread started at the end, and callback
        // and processCallback are invoked on that thread. Each URL is a plain concatenation of a
        // base URL and a file name, so base URLs need their own trailing separator.
        string Temporarysuffix = ".tmp";
        HttpWebRequest request = null;

        HttpWebResponse response = null;

        // Both settings are process-wide ServicePointManager state, so they also apply to other
        // HTTP traffic in the app.
        System.Net.ServicePointManager.DefaultConnectionLimit = 50;//设置最大连接数

        System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);

        thread = new Thread(() =>
        {
            if (!Directory.Exists(_filedirectory))
                Directory.CreateDirectory(_filedirectory);
            else
            {
                UnityEngine.Debug.Log("_filedirectory:" + _filedirectory);
            }
            // currentIndex selects the base URL; tryTime counts probes so the search below stops
            // after wrapping around once.
            int currentIndex = 0;
            int tryTime = 1;

            string _fileUrl = _urls[currentIndex] + fileNames[0];
            allTotalLength = GetLength(_fileUrl);
            Debug.LogError("allTotalLength:" + allTotalLength);
            // Only the first file name is probed to pick a URL. Example with three URLs that all
            // fail: index 0 fails, then the loop tries index 1 (tryTime 2), index 2 (tryTime 3)
            // and index 0 again (tryTime 4 > 3). It then logs and returns, so the worker ends
            // without calling callback.
            if (allTotalLength == 0)
            {
                for (int i = 0; i < _urls.Count; i++)
                {
                    currentIndex++;
                    tryTime++;
                    currentIndex = currentIndex % _urls.Count;
                    _fileUrl = _urls[currentIndex] + fileNames[0];
                    allTotalLength = GetLength(_fileUrl);

                    if (allTotalLength == 0)
                    {
                        if (tryTime > _urls.Count)
                        {
                            UnityEngine.Debug.LogError("cdn can't reachable");
                            return;
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("cdn available:" + _fileUrl);
                        break;
                    }

                }
            }
            // 总大小为所有文件在选中cdn上的大小
            for (int i = 1; i < fileNames.Count; i++)
            {
                // Starts at index 1 because the first file's size is already in allTotalLength; a
                // file that does not answer adds zero.
                allTotalLength += GetLength(_urls[currentIndex] + fileNames[i]);
            }
            // Files are processed in order on the same base URL; once a URL is chosen there is no
            // switch to another one.
            for (int i = 0; i < fileNames.Count; i++)
            {
                _fileUrl = _urls[currentIndex] + fileNames[i];
                // The temp name drops the extension, so data.zip is downloaded into data.tmp in
                // the same folder.
                string filename = Path.GetFileNameWithoutExtension(fileNames[i]);
                string ext = Path.GetExtension(fileNames[i]);
                string tempDownloadFilePath = _filedirectory + "/" + filename + Temporarysuffix;
                string realFilePath = _filedirectory + "/" + fileNames[i];
                // A finished file is counted by its size on disk and skipped; its content is not
                // compared with the server.
                if (File.Exists(realFilePath))
                {
                    FileInfo fileInfo = new FileInfo(realFilePath);
                    if (fileInfo != null)
                    {
                        allFileLength += fileInfo.Length;
                    }
                }
                else
                {
                    long currentLength = 0; //文件临时保存时的大小
                    // OpenOrCreate keeps any earlier partial temp file, whose length becomes the
                    // resume point and counts toward progress; the handle stays open into the
                    // loop.
                    FileStream fileOfLocal = new FileStream(tempDownloadFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                    if (fileOfLocal != null)
                    {
                        currentLength = fileOfLocal.Length;
                        allFileLength += currentLength;
                    }
                    //文件网路大小
                    long netFileLength = GetLength(_fileUrl);
                    Debug.LogError(currentLength + " -- " + netFileLength);

                    //本地存储文件小于网路文件时下载，临时文件已完整时只关闭并改名
                    while (currentLength < netFileLength || fileOfLocal != null)
                    {
                        // The loop runs until the temp file reaches the server size and its handle
                        // has been closed. When the temp file is already complete, one pass just
                        // closes and renames it. While the device is offline, it checks once a
                        // second without counting a failure.
                        if (Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        try
                        {
                            // Skipped when the temp file already covers the server size, so only
                            // the close and rename below run.
                            if (currentLength < netFileLength)
                            {
                                GC.Collect();
                                // The handle is null after a failed attempt closed it, so the temp
                                // file is reopened for the retry.
                                if (fileOfLocal == null)
                                    fileOfLocal = new FileStream(tempDownloadFilePath, FileMode.OpenOrCreate, FileAccess.Write);

                                request = (HttpWebRequest)WebRequest.Create(_fileUrl);
                                request.KeepAlive = false; //不使用HTTP的持续连接
                                // Both timeouts are in milliseconds, 50 seconds each.
                                request.Timeout = 50000; //设置过期时间以及读取数据过期时间
                                request.ReadWriteTimeout = 50000;
                                // Resumes with a Range header from the current temp length: with
                                // 2,000 bytes on disk it asks for byte 2000 onward. A new file
                                // sends no Range and gets the whole body.
                                if (currentLength > 0)
                                    request.AddRange((int)currentLength);
                                request.Proxy = null;
                                response = (HttpWebResponse)request.GetResponse();
                                // Writing starts at the resume offset, so received bytes continue
                                // the partial file.
                                fileOfLocal.Seek(currentLength, SeekOrigin.Begin);

                                Debug.LogError("Start GetResponseStream");
                                Stream fileNetStream = response.GetResponseStream();
                                byte[] buff = new byte[BUFFSIZE];
                                Debug.LogError("End GetResponseStream");
                                int readLength = fileNetStream.Read(buff, 0, buff.Length);

                                while (readLength > 0)
                                {
                                    // Receiving data clears the error flag set by an earlier
                                    // failed attempt.
                                    isNetError = false;

                                    // If reachability drops mid-stream it pauses half a second,
                                    // then still writes the chunk already read and keeps reading.
                                    if (Application.internetReachability == NetworkReachability.NotReachable)
                                    {
                                        Thread.Sleep(500);
                                    }
                                    //将读取的数据保存到临时文件中
                                    fileOfLocal.Write(buff, 0, readLength);
                                    currentLength += readLength;
                                    allFileLength += readLength;
                                    // Progress covers all files together: with a 1,000,000-byte
                                    // total and 250,000 bytes counted, process becomes 0.25.
                                    process = (float)(allFileLength) / (float)allTotalLength;
                                    progress = process;
                                    if (processCallback != null)
                                    {
                                        processCallback(process);
                                    }
                                    // Flushing each chunk keeps the temp file length equal to
                                    // currentLength, which the exception handler relies on to find
                                    // the resume point.
                                    fileOfLocal.Flush();
                                    //循环读取数据
                                    readLength = fileNetStream.Read(buff, 0, buff.Length);
                                }
                                // 关闭流
                                fileNetStream.Close();
                                fileNetStream.Dispose();
                                if (request != null)
                                {
                                    request.Abort();
                                    request = null;
                                }
                                if (response != null)
                                {
                                    response.Close();
                                    response = null;
                                }
                            }
                            //关闭临时文件
                            fileOfLocal.Close();
                            fileOfLocal.Dispose();
                            // Nulling the handle, together with currentLength reaching
                            // netFileLength, is what lets the outer loop end.
                            fileOfLocal = null;
                            // An attempt that reaches this point without throwing resets the
                            // failure count for this URL.
                            tryNumDic.Remove(_fileUrl);
                            // Renames only when the server size is known and reached. If GetLength
                            // returned 0, the temp file is closed and left in place, and the loop
                            // ends because the handle is now null.
                            if (currentLength >= netFileLength && netFileLength > 0)
                            {
                                Debug.Log("download finish" + _fileUrl);
                                //下载完成后把临时文件改为实际的文件名
                                File.Move(tempDownloadFilePath, realFilePath);
                                // This check only logs the outcome; a failing File.Move throws
                                // inside the try and is handled by the catch below as a failed
                                // attempt.
                                if (File.Exists(realFilePath))
                                {
                                    Debug.Log("realFilePath:" + realFilePath);
                                }
                                else
                                    Debug.Log(string.Format("File.Move:{0} to {1} falied", tempDownloadFilePath, realFilePath));
                                // 修改进度为已完成
                                process = 1f;
                                // Progress reports 1 after each finished file, and the next chunk
                                // written for a following file sets it back to the running ratio.
                                progress = process;
                                if (processCallback != null)
                                {
                                    processCallback(process);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure during the attempt lands here: the request and response
                            // are released and the temp file is closed.
                            Debug.LogError("Exception is " + ex.ToString());
                            isNetError = true;
                            if (request != null)
                            {
                                request.Abort();
                                request = null;
                            }
                            if (response != null)
                            {
                                response.Close();
                                response = null;
                            }
                            if (fileOfLocal != null)
                            {
                                // The resume point is re-read from the flushed temp file, so any
                                // chunk that reached disk is kept.
                                currentLength = fileOfLocal.Length;  //设置理论续传点为文件临时保存时的大小
                                fileOfLocal.Close();
                                fileOfLocal.Dispose();
                                fileOfLocal = null;
                            }
                            // The first failure for a URL stores 1 and later ones increment it.
                            // The 32nd failure without a completed attempt in between finds a
                            // count of 31, removes the entry and returns. That ends the whole
                            // worker without extraction or callback, with isNetError still set.
                            if (tryNumDic.ContainsKey(_fileUrl))
                            {
                                if (tryNumDic[_fileUrl] > 30)
                                {
                                    tryNumDic.Remove(_fileUrl);
                                    return;
                                }
                                else
                                {
                                    tryNumDic[_fileUrl]++;
                                }
                            }
                            else
                            {
                                tryNumDic.Add(_fileUrl, 1);
                            }
                            // Waits 10 seconds before the next attempt on the same file.
                            Thread.Sleep(10000);
                            continue;
                        }
                        finally
                        {
                            // Runs after the try and also after the catch's continue; by now the
                            // response is normally already closed and null.
                            if (response != null)
                            {
                                try
                                {
                                    response.Close();
                                    response = null;
                                }
                                catch
                                {
                                    request.Abort();
                                    request = null;
                                }
                            }
                        }
                    }
                }
            }

            // Extraction runs only when the counted bytes reach the total, and bytes counted from
            // files and temp files already on disk take part in this check.
            if (allFileLength >= allTotalLength)
            {
                Debug.Log("download finish");
                //进入解压的
                string zipFileName = string.Empty;
                string bundledataFilepath = string.Empty;
                // Among the file names, the last .txt and the last .zip (case-insensitive) are
                // picked; only the zip path is used below, and it stays empty if no zip was
                // requested.
                for (int i = 0; i < fileNames.Count; i++)
                {
                    Debug.LogError("fileName:" + fileNames[i]);
                    string target1 = _filedirectory + "/" + fileNames[i];
                    if (target1.ToLower().EndsWith(".txt"))
                    {
                        bundledataFilepath = target1;
                    }
                    else if (target1.ToLower().EndsWith(".zip"))
                    {
                        zipFileName = target1;
                    }
                }
                Debug.LogError("zipFileName:" + zipFileName);
                // The manifests are merged before extraction so that zipfiles holds the bundle
                // names for UnZip.
                ParseBundleDataCfg();
                // Extracts the chosen zip into persistancePath with the zipfiles set; the callback
                // is passed on to ZipHelper_UnZip.UnZip rather than called here.
                ZipHelper_UnZip.UnZip(zipFileName, persistancePath, zipfiles, string.Empty, true, callback);
            }
        });
        // As a background thread it does not keep the process alive at exit, and the lowest
        // priority puts it behind other threads.
        thread.IsBackground = true;
        thread.Priority = System.Threading.ThreadPriority.Lowest;
        thread.Start();
    }

    /// <summary>
    /// Splitting on both characters turns each \r\n into an empty entry, which the parse loops
    /// skip.
    /// </summary>
    static char[] splitletters = { '\r', '\n' };

    /// <summary>
    /// Merges four manifests from persistentDataPath, with each line formatted version&amp;name or
    /// version&amp;name&amp;size. streambundledata.txt only seeds versions per name. bundledata.txt
    /// appends every entry and keeps the higher version. splitbundledata.txt and zipBundleData.txt
    /// then mark a name for extraction when it is unknown or newer, replacing or appending its
    /// entry. Example: streambundledata 3&amp;ui plus bundledata 5&amp;ui&amp;100 gives ui version
    /// 5; zipBundleData 6&amp;ui&amp;120 then replaces the entry and adds ui to zipfiles, while
    /// 5&amp;ui&amp;120 would be skipped.
    /// </summary>
    private void ParseBundleDataCfg()
    {
        #region 合并streambundledata.txt
        string streambundlefilePath = UnityEngine.Application.persistentDataPath + "/streambundledata.txt";
        string bundlefilePath = UnityEngine.Application.persistentDataPath + "/bundledata.txt";
        string splitBundleFilePath = UnityEngine.Application.persistentDataPath + "/splitbundledata.txt";
        string zipBundleDataFilePath = UnityEngine.Application.persistentDataPath + "/zipBundleData.txt";
        Dictionary<string, long> bundleName2Version = new Dictionary<string, long>();
        if (File.Exists(streambundlefilePath))
        {
            string bundleCfg = File.ReadAllText(streambundlefilePath);
            string[] bundleItem = bundleCfg.Split(splitletters);
            for (int i = 0; i < bundleItem.Length; ++i)
            {
                if (string.IsNullOrEmpty(bundleItem[i])) continue;
                // A line without a second field throws IndexOutOfRangeException, and a non-numeric
                // version throws FormatException; neither is caught in this method.
                var info = bundleItem[i].Split('&');
                if (info != null)
                {
                    // Later lines for the same name overwrite earlier ones.
                    bundleName2Version[info[1]] = long.Parse(info[0]);
                }
            }
        }
        else
        {
            Debug.LogError("can't find bundledata.txt , path  = " + streambundlefilePath);
        }

        if (File.Exists(bundlefilePath))
        {
            string bundleCfg = File.ReadAllText(bundlefilePath);
            string[] bundleItem = bundleCfg.Split(splitletters);
            for (int i = 0; i < bundleItem.Length; ++i)
            {
                if (string.IsNullOrEmpty(bundleItem[i])) continue;
                var info = bundleItem[i].Split('&');
                if (info != null)
                {
                    MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                    tempBundleDataInfos.bundleName = info[1];
                    tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                    // Lines in this file and in the two manifests below need a third field, the
                    // size.
                    tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                    bundleDataInfos.Add(tempBundleDataInfos);

                    // The version map keeps the higher of the seeded and listed versions, so the
                    // later manifests compare against the newest known version.
                    if (bundleName2Version.ContainsKey(info[1]))
                    {
                        if (tempBundleDataInfos.bundleVersion > bundleName2Version[info[1]])
                        {
                            bundleName2Version[tempBundleDataInfos.bundleName] = tempBundleDataInfos.bundleVersion;
                        }
                    }
                    else
                    {
                        bundleName2Version[tempBundleDataInfos.bundleName] = tempBundleDataInfos.bundleVersion;
                    }
                }
            }
        }
        if (File.Exists(splitBundleFilePath))
        {
            string bundleCfg = File.ReadAllText(splitBundleFilePath);
            string[] bundleItem = bundleCfg.Split(splitletters);
            for (int i = 0; i < bundleItem.Length; ++i)
            {
                if (string.IsNullOrEmpty(bundleItem[i])) continue;
                var info = bundleItem[i].Split('&');
                if (info != null)
                {
                    // A newer entry here replaces the manifest entry but does not update
                    // bundleName2Version, so zipBundleData.txt below is still compared against
                    // versions from the first two files.
                    if (bundleName2Version.ContainsKey(info[1]))
                    {
                        if (long.Parse(info[0]) > bundleName2Version[info[1]])
                        {
                            int index = -1;
                            // If the name appears more than once, the search keeps the last
                            // matching position.
                            for (int j = 0; j < bundleDataInfos.Count; j++)
                            {
                                if (bundleDataInfos[j].bundleName == info[1])
                                {
                                    index = j;
                                }
                            }
                            if (index != -1)
                            {
                                MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                                tempBundleDataInfos.bundleName = info[1];
                                tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                                tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                                bundleDataInfos[index] = tempBundleDataInfos;
                            }
                            else
                            {
                                MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                                tempBundleDataInfos.bundleName = info[1];
                                tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                                tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                                bundleDataInfos.Add(tempBundleDataInfos);
                            }
                            zipfiles.Add(info[1]);
                        }
                    }
                    else
                    {
                        // A name absent from both earlier manifests is always marked for
                        // extraction.
                        zipfiles.Add(info[1]);
                        MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                        tempBundleDataInfos.bundleName = info[1];
                        tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                        tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                        
                        bundleDataInfos.Add(tempBundleDataInfos);
                    }
                }
            }
        }
        if (File.Exists(zipBundleDataFilePath))
        {
            string bundleCfg = File.ReadAllText(zipBundleDataFilePath);
            string[] bundleItem = bundleCfg.Split(splitletters);
            for (int i = 0; i < bundleItem.Length; ++i)
            {
                if (string.IsNullOrEmpty(bundleItem[i])) continue;
                var info = bundleItem[i].Split('&');
                if (info != null)
                {
                    if (bundleName2Version.ContainsKey(info[1]))
                    {

                        if (long.Parse(info[0]) > bundleName2Version[info[1]])
                        {
                            int index = -1;
                            for (int j = 0; j < bundleDataInfos.Count; j++)
                            {
                                if (bundleDataInfos[j].bundleName == info[1])
                                {
                                    index = j;
                                }
                            }
                            if (index != -1)
                            {
                                MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                                tempBundleDataInfos.bundleName = info[1];
                                tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                                tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                                bundleDataInfos[index] = tempBundleDataInfos;

                                Debug.Log(string.Format("<color=yellow>bundleDataInfos contain:{0}</color>", tempBundleDataInfos.bundleName));
                            }
                            else
                            {
                                MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                                tempBundleDataInfos.bundleName = info[1];
                                tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                                tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                                bundleDataInfos.Add(tempBundleDataInfos);
                            }
                            zipfiles.Add(info[1]);
                            Debug.Log(string.Format("<color=yellow>zipfile add:{0}</color>", info[1]));
                        }
                        else
                        {
                            
                            // Equal or older versions are neither extracted nor recorded in
                            // bundleDataInfos.
                            Debug.Log(string.Format("<color=yellow>zipfile：{0} version lower then or equal bundleDataInfos，need't download</color>", info[1]));
                        }
                    }
                    else
                    {
                        zipfiles.Add(info[1]);
                        Debug.Log(string.Format("<color=yellow>zipfile add:{0}</color>", info[1]));
                        MiracleDownManager.BundleDataInfo tempBundleDataInfos = new MiracleDownManager.BundleDataInfo();
                        tempBundleDataInfos.bundleName = info[1];
                        tempBundleDataInfos.bundleVersion = long.Parse(info[0]);
                        tempBundleDataInfos.bundleSize = long.Parse(info[2]);
                        bundleDataInfos.Add(tempBundleDataInfos);
                    }
                }
            }
        }
        else
        {
            // Without the zip manifest, zipfiles keeps only the names taken from
            // splitbundledata.txt.
            Debug.LogError("can't find zipFilePath.txt , path  = " + zipBundleDataFilePath);
        }
        #endregion
    }

    public void Close()
    {
        Debug.Log("Close");
        isStop = true;
    }

    /// <summary>
    /// 根据文件夹名和文件名获取当前文件的下载进度
    /// </summary>
    public float GetCurrentProgress(string _url, string _fileDirectory, string _fileName)
    {
        // Unlike progress, this returns a percentage from 0 to 100 and assumes the .assetbundle
        // naming, with the temp file named from _fileName plus .tmp.
        string temporaryName = _fileDirectory + "/" + _fileName + ".tmp";
        string localName = _fileDirectory + "/" + _fileName + ".assetbundle";
        string _fileUrl = _url + _fileName + ".assetbundle";
        float progress = 0;
        if (File.Exists(localName))
        {
            Debug.Log("cunzai");
            progress = 100;
        }
        else
        {
            // OpenOrCreate leaves an empty temp file behind when none existed, which reads as 0
            // bytes.
            FileStream fileOfLocal = new FileStream(temporaryName, FileMode.OpenOrCreate, FileAccess.Read);
            long currentLength = fileOfLocal.Length;
            fileOfLocal.Close();
            long netFileLength = GetLength(_fileUrl);
            Debug.Log(currentLength.ToString() + " " + netFileLength.ToString());
            // A zero server size (HEAD failed or not 200) leaves progress at 0 instead of dividing
            // by zero. Example: 300 of 1,200 bytes gives 25.
            if (netFileLength > 0)
                progress = (float)currentLength / (float)netFileLength * 100;
            Debug.Log(progress);
        }
        return progress;
    }

    public long GetRemainLength()
    {
        // Bytes still to fetch across all files; it goes negative when the counted bytes exceed
        // the total.
        return allTotalLength - allFileLength;
    }
    /// <summary>
    /// 获取网路文件大小
    /// </summary>
    private long GetLength(string _fileUrl)
    {
        // Sends a HEAD request with a 5-second timeout and returns Content-Length only for status
        // 200. Error statuses and timeouts surface as exceptions, are logged, and yield 0, which
        // callers treat as unreachable or unknown size.
        long netLength = 0;
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_fileUrl);
        Debug.LogError("_fileUrl:" + _fileUrl);
        try
        {
            request.KeepAlive = false;//不使用HTTP的持续连接
            request.Timeout = 5000; //设置过期时间
            request.Method = "HEAD";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // ContentLength is -1 when the server sends no length header, and that value is
                // returned as is.
                netLength = response.ContentLength;
            }
            Debug.LogError("length:" + netLength);
            if (response != null)
            {
                response.Close();
                response = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception：" + e.Message);
        }
        finally
        {
            // The request is aborted in every case, success or failure.
            if (request != null)
            {
                request.Abort();
                request = null;
            }
        }
        return netLength;
    }

    /// <summary>
    /// 是否是第一次删除源文件  第一次更新需要
    /// </summary>
    public bool HasZippedAllFile()
    {
        // Only the presence of the marker file zippedfile.a matters, not its content.
        string filepath = UnityEngine.Application.persistentDataPath + "/zippedfile.a";
        if (File.Exists(filepath))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 创建文件 
    /// </summary>
    public void CreateZippedAllFile()
    {
        // Creates the empty marker that HasZippedAllFile checks; an existing marker is left
        // untouched.
        string filepath = UnityEngine.Application.persistentDataPath + "/zippedfile.a";
        if (File.Exists(filepath))
        {
            return;
        }
        else
        {
            var fileOfLocal = new FileStream(filepath, FileMode.Create, FileAccess.Write);
            fileOfLocal.Close();
            fileOfLocal.Dispose(); 
        }
    }
}
