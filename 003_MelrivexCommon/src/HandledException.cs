using System;

namespace Melrivex.Common
{
    /// <summary>
    /// An error whose message is meant for the user; Central.ReportError does not log it.
    /// </summary>
    public class HandledException : Exception
    {
        public HandledException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Melrivex.Common.Exceptions
{
    public class HandledException : Common.HandledException
    {
        public HandledException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Melrivex.Common.Cloud
{
    /// <summary>The signed-in user has no multi-factor authentication set up.</summary>
    public class NoMfaException : Exception
    {
    }

    /// <summary>The user has MFA enabled but this sign-in did not use it.</summary>
    public class NotSignedInWithMfaException : Exception
    {
    }
}
