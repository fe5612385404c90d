/*
 * An exception that carries only a message, raised when a requested resource is not found.
 */
using System;

namespace Sage.Core.Common.Exceptions
{
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string message)
            : base(message)
        {
        }
    }
}
