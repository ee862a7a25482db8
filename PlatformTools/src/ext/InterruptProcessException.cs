/*
 * An ApplicationException subclass whose optional message defaults to null.
 */
using System;

namespace PlatformTools.ext
{
    public sealed class InterruptProcessException : ApplicationException
    {
        public InterruptProcessException(string message = null) : base(message) { }
    }
}
