// Stand-in for the deck-sharing Firebase Realtime Database: starts DatabaseServer.
// Usage: dotnet run --project stubs/FirebaseServer -- --port <port>   (0 or none: a free port)
using System;
using System.Threading;

namespace FirebaseServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--port");
            var port = index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 0;
            var server = new DatabaseServer();
            server.Start(port);
            Console.WriteLine("FirebaseServer listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
