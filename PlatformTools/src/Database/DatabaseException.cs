/*
 * Database error types rooted in DatabaseException, so one catch covers them all, with sealed
 * subtypes for connect, state and command failures.
 */
using System;
using System.Data.Common;

namespace PlatformTools.Database
{
	public class DatabaseException : ApplicationException
	{
		public DatabaseException()
		{
		}

		public DatabaseException(String message)
		    : base(message)
		{
		}
	}

	public sealed class DatabaseConnectException : DatabaseException
	{
		public DatabaseConnectException(String message)
			: base(message)
		{
		}
	}

	public sealed class DatabaseStateException : DatabaseException
	{
		public DatabaseStateException(String message)
			: base(message)
		{
		}
	}

	public sealed class DatabaseCommandException : DatabaseException
	{
		public DbException OwnerException { get; private set; }

		/// <summary>
		/// The provider's DbException goes into OwnerException, not to the base constructor, so
		/// InnerException stays unset.
		/// </summary>
		public DatabaseCommandException(DbException ownerException, String message)
			: base(message)
		{
			OwnerException = ownerException;
		}
	}
}
