/*
 * Toasts, printed as a line of the screen.
 */
using System;

namespace elvotor.Linux
{
    public class Message : IMessage
    {
        public void LongAlert(string message)
        {
            Console.Out.WriteLine("[toast] " + message);
        }

        public void ShortAlert(string message)
        {
            Console.Out.WriteLine("[toast] " + message);
        }
    }
}
