/*
 * Stores database connection settings in one object array: five fixed slots for host, port, login,
 * password and database, plus any extra slots a subclass reserves through the protected
 * constructor. Property setters route through the virtual SetField, the read-only indexer exposes
 * every slot by position, and CopyFrom moves slots between instances of different sizes.
 */
using System;

namespace PlatformTools.ext.Database
{
    public class ConnectionParameters
    {
        /// <summary>
        /// Slots 0 to 4 back the named properties; slots from 5 upward belong to subclasses and
        /// start as null.
        /// </summary>
        private readonly object[] fields;

        protected ConnectionParameters(int additionFieldCount)
        {
            if (additionFieldCount < 0)
                throw new ArgumentOutOfRangeException("additionFieldCount is negative");

            // Fixed slots get non-null defaults, so the property getters' casts never see null in
            // a fresh instance.
            this.fields = new object[additionFieldCount + 5];
            this.fields[0] = "localhost";
            this.fields[1] = 5432;
            this.fields[2] = string.Empty;
            this.fields[3] = string.Empty;
            this.fields[4] = string.Empty;
        }

        public ConnectionParameters()
            : this(0) { }

        public string Host
        {
            get { return (string)this.fields[0]; }
            set { this.SetField(0, value); }
        }

        public int Port
        {
            get { return (int)this.fields[1]; }
            set { this.SetField(1, value); }
        }

        public string Login
        {
            get { return (string)this.fields[2]; }
            set { this.SetField(2, value); }
        }

        public string Password
        {
            get { return (string)this.fields[3]; }
            set { this.SetField(3, value); }
        }

        public string Database
        {
            get { return (string)this.fields[4]; }
            set { this.SetField(4, value); }
        }

        /// <summary>
        /// Read-only; an index beyond the array throws IndexOutOfRangeException.
        /// </summary>
        public object this[int index]
        {
            get { return this.fields[index]; }
        }

        /// <summary>
        /// Null is ignored, so properties can never clear a slot. The == check compares references,
        /// so a boxed value such as a Port number is always stored again.
        /// </summary>
        protected virtual void SetField(int index, object value)
        {
            if (this.fields[index] == value || value == null)
                return;
            this.fields[index] = value;
        }

        /// <summary>
        /// Copies only the overlapping slots and writes them directly, so SetField overrides are
        /// not called and null extra slots are copied as they are.
        /// </summary>
        public void CopyFrom(ConnectionParameters source)
        {
            for (int i = 0; i < Math.Min(this.fields.Length, source.fields.Length); i++)
                this.fields[i] = source[i];
        }

        /// <summary>
        /// Example: host "db", port 5432, database "main" and a blank login give "db:5432\main";
        /// login "u" gives "db:5432\main@u". The password is never included.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Login))
                return string.Format(
                    "{0}:{1}\\{2}",
                    this.Host,
                    this.Port,
                    this.Database);
            else
                return string.Format(
                    "{0}:{1}\\{2}@{3}",
                    this.Host,
                    this.Port,
                    this.Database,
                    this.Login);
        }
    }
}
