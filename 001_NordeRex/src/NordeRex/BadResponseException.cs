/*
 * Thrown when a server reply has an error status or mismatched hash.
 */
using System;

namespace NordeRex
{
    class BadResponseException : Exception
    {
        public BadResponseException()
        {

        }

        public BadResponseException(string message) : base(message)
        {
        }
    }
}
