/*
 * Stores one extraction job's archive, target folder, password and overwrite flag; UnZip runs it
 * and passes the boolean result to the optional callback.
 */
using System;
using UnityEngine;

public class ThreadUnzip
{
    public string zipName;
    public string targetPath;
    public string pass;
    public bool overwrite;
    public Action<bool> action;

    public ThreadUnzip(string name, string path,string p, bool write, Action<bool> a)
    {
        zipName = name;
        targetPath = path;
        pass = p;
        overwrite = write;
        action = a;
    }

    public void UnZip()
    {
        bool result = ZipHelper_UnZip.UnZip(zipName, targetPath, pass, overwrite);

        if (action != null)
            action(result);
    }
}
