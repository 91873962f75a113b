// Plays the calling game's part: dotnet run --project example -- FOLDER URL[,URL...] FILE...
using System;
using System.Linq;

string folder = args[0];
UnityEngine.Application.persistentDataPath = folder;
var down = new MyHttpDownLoad();
down.persistancePath = folder;
down.Download(args[1].Split(',').ToList(), folder, args.Skip(2).ToList(),
    bundles => Console.WriteLine("bundles: " + string.Join(", ", bundles)),
    process => Console.WriteLine("progress: " + process));
down.thread.Join();
Console.WriteLine("remain: " + down.GetRemainLength());
