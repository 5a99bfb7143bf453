/*
 * Turns a lambda such as () => Foo.Bar(1) into the MethodInfo of Bar without running it. The three
 * typed overloads let callers write the lambda with or without a parameter or result. Each passes
 * it, as a LambdaExpression, to the general overload. That overload accepts only a body that is a
 * single method call and throws ArgumentException for anything else, such as a property access.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Provides utility methods to get MethodInfo from lambda expressions.
    /// </summary>
    public static class SymbolExtensions
    {
        /// <summary>
        /// Gets MethodInfo from given lambda expression.
        /// </summary>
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
            var methodCallExpression = expression.Body as MethodCallExpression;
            if (methodCallExpression == null)
            {
                throw new ArgumentException("Invalid Expression. Expression should consist of a Method call only.");
            }

            return methodCallExpression.Method;
        }
    }
}
