/*
 * Gets the MethodInfo of the method called in a lambda body; for example, () => obj.Run() gives
 * Run. The typed overloads just forward to the LambdaExpression one.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Cyredor.Compute.DesktopUtils;

public static class SymbolExtensions
{
    public static MethodInfo GetMethodInfo(Expression<Action> expression)
    {
        return GetMethodInfo((LambdaExpression)expression);
    }

    public static MethodInfo GetMethodInfo<T>(Expression<Action<T>> expression)
    {
        return GetMethodInfo((LambdaExpression)expression);
    }

    public static MethodInfo GetMethodInfo<T, TResult>(Expression<Func<T, TResult>> expression)
    {
        return GetMethodInfo((LambdaExpression)expression);
    }

    public static MethodInfo GetMethodInfo(LambdaExpression expression)
    {
        // A body that is not a direct method call, such as the property access x => x.Name,
        // throws.
        var unaryExpression = expression.Body as MethodCallExpression;
        if (unaryExpression == null)
        {
            throw new ArgumentException("Invalid Expression. Expression should consist of a Method call only.");
        }

        return unaryExpression.Method;
    }
}
