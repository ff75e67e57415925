// Stand-in front program: FrontHost.exe <configs folder>, then commands on standard input.
using System;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace FrontHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
            // Log lines go to standard error, so standard output keeps to the front's own lines.
            var layout = new PatternLayout("%level %message%newline");
            var appender = new ConsoleAppender { Target = ConsoleAppender.ConsoleError, Layout = layout };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), appender);

            var front = new FrontProgram(args[0], Console.In, Console.Out);
            front.Start(LogManager.GetLogger(typeof(Program)));
            while (front.Execute(Console.ReadLine()))
            {
            }
            front.Plugin.Dispose();
        }
    }
}
