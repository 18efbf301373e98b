/*
 * The kinds of expression node; each factory helper on Expression stamps one of these on the node
 * it builds, and BuildString prints the kind's name for the binary and unary forms.
 */
using System;

namespace System.Expressions {

    public enum ExpressionType {
        Add,
        And,
        As,
        BitwiseAnd,
        BitwiseNot,
        BitwiseOr,
        BitwiseXor,
        Cast,
        Coalesce,
        Concat,
        Constant,
        Divide,
        EQ,
        Funclet,
        GE,
        GT,
        Index,
        Invoke,
        Is,
        LE,
        LShift,
        LT,
        Lambda,
        Len,
        MemberAccess,
        MethodCall,
        Modulo,
        Multiply,
        NE,
        Negate,
        New,
        NewArrayBounds,
        NewArrayInit,
        Not,
        Or,
        Parameter,
        RShift,
        Subtract
    }
}
