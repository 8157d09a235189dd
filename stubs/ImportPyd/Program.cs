// Stand-in for import_pyd.exe, the product's task process that UpdateTask keeps running.
// It only records the arguments it was started with in import_pyd.args.log beside itself.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "import_pyd.args.log"), string.Join(" ", args) + Environment.NewLine);
    }
}
