using System;

namespace Velrevel.shared
{
    /// <summary>
    /// A server's error_message, shown to the user as it is.
    /// </summary>
    public class TException : Exception
    {
        public TException(string message) : base(message)
        {
        }
    }
}
