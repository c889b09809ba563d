using System.Collections.Generic;
using System.Linq.Expressions;
using Dart.Linq;

namespace Dart.Optimization
{
    /// <summary>
    /// Класс, предоставляющий методы для обработки выражений типа Expression
    /// </summary>
    /// <typeparam name="TMetadata">Тип пользовательских метаданых, которые будут вычисляться для узлов дерева</typeparam>

    public class ExpressionMetadata<TMetadata>
    {
        private Expression root;
        private Dictionary<Expression, TMetadata> table;

        public ExpressionMetadata(Expression root)
        {
            this.root = root;
            this.table = new Dictionary<Expression, TMetadata>();
        }

        public TMetadata this[Expression expression]
        {
            get
            {
                return table[expression];
            }
            set
            {
                table[expression] = value;
            }
        }

        /// <summary>
        /// Метод, вычисляющий метаданные для каждого узла и возвращаюийй объект типа ExpressionMetadata с пользовательскими меаданными
        /// </summary>
        /// <param name="expression">Expression, для поддерева которого вычисляются метаданные</param>
        /// <param name="provider">Функция, вычисляющая метаданные для отдельного узла</param>
        /// <returns>Объект ExpressionMetadata с вычисленными метаданными</returns>
        public static ExpressionMetadata<TMetadata> BuildForEach(Expression expression, MetadataProvider provider)
        {
            ExpressionMetadata<TMetadata> exprMetadata = new ExpressionMetadata<TMetadata>(expression);
            ProcessForEach(exprMetadata, expression, provider);
            return exprMetadata;
        }

        private static void ProcessForEach(ExpressionMetadata<TMetadata> em, Expression exp, MetadataProvider provider)
        {
            foreach (Expression expr in ExpressionUtils.GetChildren(exp))
            {
                ProcessForEach(em, expr, provider);
            }
            em.table[exp] = provider(exp, em);
        }

        

        public delegate TMetadata MetadataProvider(Expression expression, ExpressionMetadata<TMetadata> metadata);
    }
}
