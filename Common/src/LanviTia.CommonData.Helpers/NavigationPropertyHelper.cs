/*
 * Turns a lambda over a model into a dotted include path by walking its expression from the
 * outermost member back to the lambda's parameter.
 */
using System.Linq.Expressions;

namespace LanviTia.CommonData.Helpers
{
    public static class NavigationPropertyHelper
    {
        /// <summary>The include path of a navigation property chain, e.g. s => s.SwimMeet.RecordTags gives "SwimMeet.RecordTags".</summary>
        public static string Include<TModel>(Expression<Func<TModel, object>> navigation)
        {
            // A stack is used because the walk meets the last member first: pushing Name and then
            // SwimMeet, then joining, gives "SwimMeet.Name".
            var names = new Stack<string>();
            var expression = navigation.Body;
            while (true)
            {
                switch (expression)
                {
                    // Conversions are skipped because a value-type property boxed to object gets
                    // wrapped in a Convert node.
                    case UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } convert:
                        expression = convert.Operand;
                        continue;
                    case MemberExpression member:
                        names.Push(member.Member.Name);
                        expression = member.Expression;
                        continue;
                    case ParameterExpression:
                        return string.Join(".", names);
                    // Method calls, indexers, constants, captured variables and static members,
                    // whose member has no target, all end here.
                    default:
                        throw new ArgumentException("Only a chain of properties of the parameter can be included.", nameof(navigation));
                }
            }
        }
    }
}
