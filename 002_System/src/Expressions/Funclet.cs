/*
 * A small piece of code that a FuncletExpression carries in place of a subtree: calling it yields
 * the value the node stands for.
 */
using System;

namespace System.Expressions {

    public delegate object Funclet();
}
