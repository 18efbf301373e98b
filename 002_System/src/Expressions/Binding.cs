/*
 * Pairs a member with the expression that supplies its value, held in an object construction
 * node's bindings; it does not render itself.
 */
using System.Reflection;

namespace System.Expressions {
    public sealed class Binding {
        private Expression expr;
        private MemberInfo member;

        internal Binding(MemberInfo member, Expression expr) {
            this.expr = expr;
            this.member = member;
        }

        public Expression Expression {
            get { return this.expr; }
        }

        public MemberInfo Member {
            get { return this.member; }
        }

    }
}
