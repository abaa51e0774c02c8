using System;

namespace DataProviders.VTExceptions
{
    /// <summary>
    /// Exception for a failed database update; carries only an optional message.
    /// </summary>
    public class DbUpdateException : Exception
    {
        public DbUpdateException()
        {
        }

        public DbUpdateException(string message)
            : base(message)
        {
        }
    }
}
