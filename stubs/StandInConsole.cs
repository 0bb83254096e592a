// Part of the stand-ins in stubs/ (not of the service): their standard-input loop.
using System;
using System.Threading;

internal static class StandInConsole
{
    /// <summary>
    /// Turns each line of standard input into a message and sends it (a null message sends nothing; an
    /// error is printed), then keeps the program running after the input ends.
    /// </summary>
    internal static void Run<T>(Func<string[], T> command, Action<T> send) where T : class
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                var msg = command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (msg != null)
                    send(msg);
            }
            catch (Exception e)
            {
                Console.WriteLine("? {0}", e.Message);
            }
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
