/*
 * Carries the message of a failed font file move; Message returns exactly the constructor text.
 */
using System;

namespace NordeRex
{
    class MoveFontException : Exception
    {

        public override string Message
        {
            get;
        }
        public MoveFontException(string message)
        {
            this.Message = message;
        }
    }
}
