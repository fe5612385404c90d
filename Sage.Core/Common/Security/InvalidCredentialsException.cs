using System;

namespace Sage.Core.Common.Security
{
    /// <summary>
    /// Thrown when no access token can be had from the stored sign-in: the user must sign in again.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(Exception innerException)
            : base("The stored Office 365 sign-in is not valid; please sign in again.", innerException)
        {
        }
    }
}
