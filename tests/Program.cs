/*
 * The test exe's entry point: xunit's console runner, then an immediate exit. Under Mono the
 * runtime's shutdown aborts a timer thread that the runner leaves behind and dies with SIGABRT
 * after the tests have run; _exit ends the process with the runner's own result instead.
 */
using System;
using System.Runtime.InteropServices;
using Xunit.Runner.InProc.SystemConsole;

namespace Selvovio.CCManage.BLL.Tests
{
    internal static class Program
    {
        [DllImport("libc")]
        private static extern void _exit(int status);

        public static int Main(string[] args)
        {
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Console.Out.Flush();
            _exit(result);
            return result;
        }
    }
}
