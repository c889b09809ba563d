/*
 * Base of all macro syntax nodes; Expand returns an expanded copy.
 */
namespace Dart.Parsing {
    public abstract class MacroExpression {
        public abstract MacroExpression Expand();
    }
}
