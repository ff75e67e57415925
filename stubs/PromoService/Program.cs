// Replacement of the promo web service: PromoService.exe <port> <data file>, on 127.0.0.1 only.
using System;
using System.Text;
using System.Threading;

namespace PromoService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            using (var server = new PromoServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine($"Promo service on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
