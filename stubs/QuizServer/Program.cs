// Stand-in for the quiz API server. Usage:
//   dotnet run --project stubs/QuizServer -- --auth-code CODE [--port 5080] [--data data.json]
using System;
using System.IO;
using System.Threading;

namespace QuizServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string authCode = null;
            string data = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--auth-code": authCode = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            if (authCode == null)
            {
                Console.Error.WriteLine("--auth-code is required");
                Environment.Exit(2);
            }

            using (var server = new Server(port, authCode, data))
            {
                server.Start();
                Console.WriteLine($"Quiz server on http://127.0.0.1:{port}/Api/Api2.ashx");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
