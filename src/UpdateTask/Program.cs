namespace UpdateTask
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Launcher.Launch(args);
        }
    }
}
