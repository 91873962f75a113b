/*
 * Tests ZipHelper_UnZip and ThreadUnzip on small zips that MakeZip writes into a fresh temporary
 * root, which Dispose deletes. MakeZip is also used by MyHttpDownLoadTests to build its served
 * patch zip. The cases check that extracted paths are lowercased, that a name list filters
 * entries, and that a patch zip named "name&version" lands one folder above its version folder,
 * without .meta files, and passes its list to a callback. Other cases cover the overwrite flag,
 * skipping an entry that escapes the target, and passwords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class ZipHelperTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ZipHelperTests()
    {
        Directory.CreateDirectory(root);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    // Writes a zip whose entries hold their own names as text.
    internal static string MakeZip(string path, string password, params string[] names)
    {
        // Each entry's bytes are its own name, so a test can tell which entry ended up at which
        // path.
        using (var zip = new ZipOutputStream(File.Create(path)))
        {
            // A null password writes plain entries, and any other value makes SharpZipLib encrypt
            // each entry.
            zip.Password = password;
            foreach (string name in names)
            {
                zip.PutNextEntry(new ZipEntry(name));
                byte[] data = System.Text.Encoding.UTF8.GetBytes(name);
                zip.Write(data, 0, data.Length);
            }
        }
        return path;
    }

    [Fact]
    public void UnZipExtractsEveryEntryLowercased()
    {
        string zip = MakeZip(root + "/a.zip", null, "Data/Hero.PNG", "Readme.TXT");

        Assert.True(ZipHelper_UnZip.UnZip(zip, root + "/out", null, false));

        Assert.Equal("Data/Hero.PNG", File.ReadAllText(root + "/out/data/hero.png"));
        Assert.Equal("Readme.TXT", File.ReadAllText(root + "/out/readme.txt"));
    }

    [Fact]
    public void UnZipWithListExtractsOnlyListedEntries()
    {
        string zip = MakeZip(root + "/a.zip", null, "Data/Hero.PNG", "Data/Other.png");

        // The list spells the folder in lowercase and the entry still matches, while Other.png is
        // left out.
        Assert.True(ZipHelper_UnZip.UnZip(zip, root + "/out", new HashSet<string> { "data/Hero.PNG" }, null, false));

        Assert.True(File.Exists(root + "/out/data/hero.png"));
        Assert.False(File.Exists(root + "/out/data/other.png"));
    }

    [Fact]
    public void PatchUnZipDropsVersionAndMetaThenCallsBack()
    {
        string zip = MakeZip(root + "/patch&1.2.zip", null, "Data/Hero.PNG", "Data/Hero.PNG.meta", "1.2/UI/b.txt");
        var list = new HashSet<string> { "x" };
        HashSet<string> got = null;

        // The target ends in the version folder "1.2", yet files are expected under res itself,
        // and the entry's own leading "1.2/" is dropped as well.
        Assert.True(ZipHelper_UnZip.UnZip(zip, root + "/res/1.2", list, null, false, l => got = l));

        // The callback must receive the very set that was passed in, not a copy.
        Assert.Same(list, got);
        Assert.True(File.Exists(root + "/res/data/hero.png"));
        Assert.True(File.Exists(root + "/res/ui/b.txt"));
        Assert.False(File.Exists(root + "/res/data/hero.png.meta"));
    }

    [Fact]
    public void ThreadUnzipHandsResultToAction()
    {
        string zip = MakeZip(root + "/a.zip", null, "Data/Hero.PNG");
        bool? result = null;
        // ThreadUnzip holds the arguments, so its parameterless UnZip can serve as a thread start
        // and report through the action.
        var unzip = new ThreadUnzip(zip, root + "/out", null, false, r => result = r);

        var thread = new Thread(unzip.UnZip);
        thread.Start();
        thread.Join();

        Assert.True(result);
        Assert.True(File.Exists(root + "/out/data/hero.png"));
    }

    [Fact]
    public void OverWriteDecidesWhetherExistingFileIsReplaced()
    {
        string zip = MakeZip(root + "/a.zip", null, "a.txt");
        Directory.CreateDirectory(root + "/out");
        File.WriteAllText(root + "/out/a.txt", "old");

        // With overwrite false the existing file keeps "old"; with true it gets the entry's text.
        ZipHelper_UnZip.UnZip(zip, root + "/out", null, false);
        Assert.Equal("old", File.ReadAllText(root + "/out/a.txt"));

        ZipHelper_UnZip.UnZip(zip, root + "/out", null, true);
        Assert.Equal("a.txt", File.ReadAllText(root + "/out/a.txt"));
    }

    [Fact]
    public void EntryOutsideTargetIsSkipped()
    {
        // "../evil.txt" would resolve to root/evil.txt; it is skipped while good.txt is still
        // extracted and the call returns true.
        string zip = MakeZip(root + "/a.zip", null, "../evil.txt", "good.txt");

        Assert.True(ZipHelper_UnZip.UnZip(zip, root + "/out", null, false));

        Assert.False(File.Exists(root + "/evil.txt"));
        Assert.True(File.Exists(root + "/out/good.txt"));
    }

    [Fact]
    public void EncryptedZipNeedsTheRightPassword()
    {
        string zip = MakeZip(root + "/a.zip", "secret", "a.txt");

        // A wrong password makes UnZip return false rather than throw.
        Assert.False(ZipHelper_UnZip.UnZip(zip, root + "/bad", "wrong", false));
        Assert.True(ZipHelper_UnZip.UnZip(zip, root + "/good", "secret", false));
        Assert.Equal("a.txt", File.ReadAllText(root + "/good/a.txt"));
    }
}
