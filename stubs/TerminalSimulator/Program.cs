// Stand-in for the terminals themselves (see Simulator.cs): the console entry point.
// dotnet run --project stubs/TerminalSimulator -- --ssi 9101 --privat 9102 --kkm 9103
//   [--ssi-bad-lrc] [--privat-error] [--kkm-eot]
using System;
using System.Threading;

namespace TerminalSimulator
{
    internal static class Program
    {
        private const string Usage = "usage: TerminalSimulator [--ssi PORT] [--privat PORT] [--kkm PORT] [--ssi-bad-lrc] [--privat-error] [--kkm-eot]";

        public static int Main(string[] args)
        {
            int? ssi = null, privat = null, kkm = null;
            bool badLrc = false, privatError = false, kkmEot = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--ssi": ssi = int.Parse(args[++i]); break;
                        case "--privat": privat = int.Parse(args[++i]); break;
                        case "--kkm": kkm = int.Parse(args[++i]); break;
                        case "--ssi-bad-lrc": badLrc = true; break;
                        case "--privat-error": privatError = true; break;
                        case "--kkm-eot": kkmEot = true; break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (ssi == null && privat == null && kkm == null)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (var simulator = new Simulator(ssi, privat, kkm) { SsiBadLrc = badLrc, PrivatError = privatError, KkmEot = kkmEot })
            {
                simulator.Start();
                if (ssi != null)
                    Console.WriteLine($"SSI JSON terminal S{simulator.SsiPort:D7} on 127.0.0.1:{simulator.SsiPort}");
                if (privat != null)
                    Console.WriteLine($"PrivatJSON terminal P{simulator.PrivatPort:D7} on 127.0.0.1:{simulator.PrivatPort}");
                if (kkm != null)
                    Console.WriteLine($"KKM cash register K{simulator.KkmPort:D7} on 127.0.0.1:{simulator.KkmPort}");
                Console.WriteLine("Ctrl+C stops.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
