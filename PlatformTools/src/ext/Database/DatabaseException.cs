/*
 * Defines the exception hierarchy for database errors: connect, state and command failures all
 * derive from one base type. The command variant also keeps the provider's DbException.
 */
using System;
using System.Data.Common;

namespace PlatformTools.ext.Database
{
    public class DatabaseException : ApplicationException
    {
        public DatabaseException()
            : base() { }

        public DatabaseException(string message)
            : base(message) { }
    }

    public sealed class DatabaseConnectException : DatabaseException
    {
        public DatabaseConnectException(string message)
            : base(message) { }
    }

    public sealed class DatabaseStateException : DatabaseException
    {
        public DatabaseStateException(string message)
            : base(message) { }
    }

    public sealed class DatabaseCommandException : DatabaseException
    {
        /// <summary>
        /// The provider exception behind a failed command. Only the constructor sets it.
        /// </summary>
        public DbException OwnerException { get; private set; }

        public DatabaseCommandException(DbException ownerException, string message)
            : base(message)
        {
            this.OwnerException = ownerException;
        }
    }
}
