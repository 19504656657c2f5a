/*
 * Starts the member web service stand-in: MemberServer.exe [prefix], by default
 * http://127.0.0.1:5080/, with the data of seed.json beside it, until the process is ended.
 */
using System;
using System.IO;
using System.Threading;

namespace MemberServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var server = new MemberServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            server.Start(prefix);
            Console.WriteLine("Member service stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
