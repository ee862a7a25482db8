/*
 * Holds database connection settings in one object array whose slots 0 to 4 are host, port, login,
 * password and database name; derived classes ask the protected constructor for extra slots after
 * these. Typed properties cast their slot on read and write through the virtual SetField, while
 * CopyFrom and ToString read the array directly.
 */
using System;

namespace PlatformTools.Database
{
    public class ConnectionParameters
    {
        private readonly Object[] fields;

        //-----------------------------------------------------------------------

        protected ConnectionParameters(Int32 additionFieldCount)
        {
            // Zero is allowed and gives the plain five-slot layout used by the public constructor.
            if (additionFieldCount < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "additionFieldCount is negative");
            }

            fields = new Object[additionFieldCount + 5];

            fields[0] = "localhost";
            fields[1] = 5432;
            fields[2] = String.Empty;
            fields[3] = String.Empty;
            fields[4] = String.Empty;
        }

        public ConnectionParameters()
            : this(0)
        {
        }

        //-----------------------------------------------------------------------

        public String Host
        {
            get
            {
                return (String)fields[0];
            }
            set
            {
                SetField(0, value);
            }
        }

        public Int32 Port
        {
            get
            {
                return (Int32)fields[1];
            }
            set
            {
                SetField(1, value);
            }
        }

        public String Login
        {
            get
            {
                return (String)fields[2];
            }
            set
            {
                SetField(2, value);
            }
        }

        public String Password
        {
            get
            {
                return (String)fields[3];
            }
            set
            {
                SetField(3, value);
            }
        }

        public String Database
        {
            get
            {
                return (String)fields[4];
            }
            set
            {
                SetField(4, value);
            }
        }

        /// <summary>
        /// Read-only access to any slot, including extra ones from index 5 up; an index outside the
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public Object this[Int32 index]
        {
            get
            {
                return fields[index];
            }
        }

        //-----------------------------------------------------------------------

        protected virtual void SetField(Int32 index, Object value)
        {
            // A null value is ignored, so a property cannot be cleared to null and keeps its old
            // value; the equality test compares references, so it skips only the very same object.
            if (fields[index] == value ||
                value == null)
            {
                return;
            }

            fields[index] = value;
        }

        public void CopyFrom(ConnectionParameters source)
        {
            // Copies only the slots both arrays share and writes them straight into the array,
            // bypassing SetField and any override of it.
            for (Int32 i = 0;
                i < Math.Min(fields.Length, source.fields.Length); i++)
            {
                fields[i] = source[i];
            }
        }

        public override String ToString()
        {
            // The password is never included; Host localhost, Port 5432, Database app and a blank
            // Login give localhost:5432\app, and Login bob appends @bob.
            if (String.IsNullOrWhiteSpace(Login))
            {
                return String.Format(
                    "{0}:{1}\\{2}", Host, Port, Database);
            }

            return String.Format(
                "{0}:{1}\\{2}@{3}", Host, Port, Database, Login);
        }
    }
}
