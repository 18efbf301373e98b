/*
 * Sealed exception type with only a parameterless constructor, so it carries the default Exception
 * message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Expressions;


namespace System.Query {
    public sealed class EmptySequenceException : Exception {
        public EmptySequenceException() {
        }
    }

}
