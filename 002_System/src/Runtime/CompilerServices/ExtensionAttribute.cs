/*
 * Declares the ExtensionAttribute that MethodCallExpression checks to print a call's first
 * argument as its receiver.
 */
using System;

namespace System.Runtime.CompilerServices {

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method,AllowMultiple=false)]
    public sealed class ExtensionAttribute : System.Attribute {
    }

}
