/*
 * Tests MyHttpDownLoad against a local HttpListener that serves files from a temporary "served"
 * folder, while downloads land in a "local" folder that is also set as persistentDataPath. xUnit
 * builds a new instance for each test, so the constructor creates both folders and starts the
 * listener, and Dispose closes it and deletes the whole tree. Serve records every Range header,
 * which lets the resume test check the offset that was asked for. Each download test starts the
 * work and then joins down.thread before it asserts anything. FreeUrl supplies addresses where
 * nothing answers, which forces a fall-through to the next URL or a full failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using Xunit;

// One class, so that the tests that set Application.persistentDataPath run one at a time.
public class MyHttpDownLoadTests : IDisposable
{
    /// <summary>
    /// A fresh GUID folder per instance keeps the files of one test out of another's.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly string served;
    readonly string folder;
    readonly HttpListener server = new HttpListener();
    /// <summary>
    /// The port was free when probed; the listener then binds this same address.
    /// </summary>
    readonly string url = FreeUrl();
    /// <summary>
    /// Serve runs on listener callback threads, so every add to this list is done under its lock.
    /// </summary>
    readonly List<string> ranges = new List<string>();
    readonly MyHttpDownLoad down = new MyHttpDownLoad();

    public MyHttpDownLoadTests()
    {
        served = Directory.CreateDirectory(root + "/served").FullName;
        folder = Directory.CreateDirectory(root + "/local").FullName;
        UnityEngine.Application.persistentDataPath = folder;
        down.persistancePath = folder;
        server.Prefixes.Add(url);
        server.Start();
        // Starts the accept loop; Serve arms the next accept for each request it takes.
        server.BeginGetContext(Serve, null);
    }

    public void Dispose()
    {
        server.Close();
        Directory.Delete(root, true);
    }

    // An address at a port that nothing listens on once the probe stops.
    static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    // Answers HEAD with the length, GET with the file, and "bytes=N-" with 206 and the rest.
    void Serve(IAsyncResult ar)
    {
        HttpListenerContext context;
        try
        {
            context = server.EndGetContext(ar);
            // The next accept is armed before this request is handled; once Dispose closes the
            // server, EndGetContext throws and the catch ends the loop.
            server.BeginGetContext(Serve, null);
        }
        catch (Exception)
        {
            return;
        }
        // The leading slash is dropped and percent-escapes are decoded, so the request path maps
        // onto a file name under served.
        string path = served + "/" + Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
        var response = context.Response;
        if (!File.Exists(path))
        {
            response.StatusCode = 404;
            response.Close();
            return;
        }
        byte[] data = File.ReadAllBytes(path);
        int from = 0;
        string range = context.Request.Headers["Range"];
        if (range != null)
        {
            lock (ranges)
                ranges.Add(range);
            // Only open-ended ranges are handled: "bytes=300-" loses its six-character prefix and
            // the trailing dash, which leaves 300.
            from = int.Parse(range.Substring(6).TrimEnd('-'));
            response.StatusCode = 206;
            // For a 600-byte file and an offset of 300, this sends "bytes 300-599/600" and a
            // length of 300.
            response.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
        }
        response.ContentLength64 = data.Length - from;
        // HEAD gets the length header only and no body.
        if (context.Request.HttpMethod != "HEAD")
            response.OutputStream.Write(data, from, data.Length - from);
        response.Close();
    }

    byte[] ServeZip()
    {
        // Mixed-case names and a .meta entry let the tests check lowercasing and the dropping of
        // .meta files.
        ZipHelperTests.MakeZip(served + "/patch&1.2.zip", null, "Data/Hero.PNG", "Data/Hero.PNG.meta", "Data/UI/a.txt");
        return File.ReadAllBytes(served + "/patch&1.2.zip");
    }

    [Fact]
    public void DownloadFetchesEachFileThenUnzipsAndHandsOnNewerBundles()
    {
        ServeZip();
        // The server list has "same" at an equal version, "newer" raised from 5 to 6, and "added"
        // missing from the local list, so only the last two should be handed on.
        File.WriteAllText(served + "/zipBundleData.txt", "5&same&1\n6&newer&1\n1&added&1\n");
        File.WriteAllText(folder + "/bundledata.txt", "5&same&1\n5&newer&1\n");
        var progresses = new List<float>();
        HashSet<string> bundles = null;

        // The first address is dead, so the file can only arrive through the second one.
        down.Download(new List<string> { FreeUrl(), url }, folder,
            new List<string> { "zipBundleData.txt", "patch&1.2.zip" }, b => bundles = b, progresses.Add);
        down.thread.Join();

        Assert.Equal(File.ReadAllBytes(served + "/zipBundleData.txt"), File.ReadAllBytes(folder + "/zipBundleData.txt"));
        Assert.Equal("Data/Hero.PNG", File.ReadAllText(folder + "/data/hero.png"));
        Assert.True(File.Exists(folder + "/data/ui/a.txt"));
        Assert.False(File.Exists(folder + "/data/hero.png.meta"));
        Assert.Equal(1f, progresses.Last());
        Assert.Equal(1f, down.progress);
        Assert.Equal(0, down.GetRemainLength());
        Assert.Equal(new[] { "added", "newer" }, bundles.OrderBy(b => b));
    }

    [Fact]
    public void DownloadResumesHalfDoneFileAndRenamesCompleteOne()
    {
        byte[] zip = ServeZip();
        // Half the zip is left as a .tmp, and the test expects one ranged request from that
        // length, followed by a rename to .zip.
        File.WriteAllBytes(folder + "/patch&1.2.tmp", zip.Take(zip.Length / 2).ToArray());
        File.WriteAllText(served + "/zipBundleData.txt", "1&a&1\n");
        File.WriteAllText(folder + "/zipBundleData.tmp", "1&a&1\n");

        down.Download(new List<string> { url }, folder, new List<string> { "zipBundleData.txt", "patch&1.2.zip" });
        down.thread.Join();

        // The already complete zipBundleData.tmp must not produce a ranged request; only the zip
        // does.
        Assert.Equal(new[] { "bytes=" + zip.Length / 2 + "-" }, ranges);
        Assert.Equal(zip, File.ReadAllBytes(folder + "/patch&1.2.zip"));
        Assert.Equal("1&a&1\n", File.ReadAllText(folder + "/zipBundleData.txt"));
    }

    [Fact]
    public void DownloadStopsWhenNoAddressIsReachable()
    {
        bool called = false;

        // Both addresses are dead, so no file may be written and the bundle callback must never
        // run.
        down.Download(new List<string> { FreeUrl(), FreeUrl() },
            folder, new List<string> { "patch&1.2.zip" }, b => called = true);
        down.thread.Join();

        Assert.Empty(Directory.GetFiles(folder));
        Assert.False(called);
    }

    [Fact]
    public void GetCurrentProgressMeasuresLocalFile()
    {
        File.WriteAllBytes(served + "/b.assetbundle", new byte[100]);
        File.WriteAllBytes(folder + "/b.tmp", new byte[50]);
        File.WriteAllBytes(folder + "/done.assetbundle", new byte[1]);

        // A finished .assetbundle reads as 100, and a .tmp reads as its share of the served
        // length: 50 of 100 bytes gives 50.
        Assert.Equal(100f, down.GetCurrentProgress(url, folder, "done"));
        Assert.Equal(50f, down.GetCurrentProgress(url, folder, "b"));
        // The .tmp is closed again.
        new FileStream(folder + "/b.tmp", FileMode.Open, FileAccess.Write, FileShare.None).Close();
    }

    [Fact]
    public void ZippedAllFileMarker()
    {
        // A fresh folder has no marker until CreateZippedAllFile writes one.
        Assert.False(down.HasZippedAllFile());
        down.CreateZippedAllFile();
        Assert.True(down.HasZippedAllFile());
    }

    [Fact]
    public void CertificateCheckRefusesNameMismatch()
    {
        // Only the policy errors decide the result here, since the certificate and chain passed in
        // are null.
        Assert.False(down.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        Assert.True(down.MyRemoteCertificateValidationCallback(null, null, null, SslPolicyErrors.None));
    }
}
