// Stand-in for UpdateLive.exe, the product's updater that swaps the files a running program locks.
// It only records the arguments it was started with in UpdateLive.args.log beside itself.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateLive.args.log"), string.Join(" ", args) + Environment.NewLine);
    }
}
