/*
 * Resolves placeholder expressions against a round message. Eval finds the first "{name}" in an
 * expression and gets that value from the message. It returns the value itself when the expression
 * is only the placeholder, and otherwise substitutes the value into the text. The EvalAs methods
 * shape Eval's result as a string or a sequence.
 */
namespace MinigameEngine.Infrastructure.Executor.Message
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Messaging;
    using Extensions;

    public class MessageContext
    {
        public readonly IRoundMessage Message;

        public MessageContext(IRoundMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Message = message;
        }

        public object Eval(string expression, Func<object, object> toString = null)
        {
            // Null or empty text, and text without a placeholder, are returned unchanged.
            if (string.IsNullOrEmpty(expression) || !expression.ContainsCurlyBraces())
            {
                return expression;
            }

            if (toString == null)
            {
                toString = x => x;
            }

            // Only the first placeholder name is resolved. Every occurrence of that name is
            // replaced, while placeholders with other names stay literal.
            var paramName = expression.GetStringBetweenCurlyBraces();
            var paramNameWithCurlyBraces = paramName.WrappedWithCurlyBraces();
            var value = Message.GetPropertyValue(paramName);
            if (value == null)
            {
                throw new MissingParameterException(paramName);
            }

            object param = value;

            Func<object, object> projection;
            // "{score}" with score 5 yields the object 5 through the default identity projection,
            // while "Score {score}" yields "Score 5".
            if (expression.JustParameterInCurlyBraces())
            {
                projection = toString;
            }
            else
            {
                projection = x => expression.Replace(paramNameWithCurlyBraces, toString(x).ToString());
            }

            Type paramType = param.GetType();

            if (paramType.GetTypeInfo().IsPrimitive || paramType == typeof(string) || paramType == typeof(decimal))
            {
                return projection(param);
            }

            // Collections are projected lazily, item by item, so "Item {list}" over [1,2] yields
            // "Item 1" and "Item 2". Strings never reach this check because they match the earlier
            // one.
            if (param is IEnumerable paramAsEnum)
            {
                return paramAsEnum.Cast<object>().Select(projection);
            }

            // Any other object is returned as it is, with no projection or substitution.
            return param;
        }

        public IEnumerable EvalAsEnumerable(string expression, Func<object, object> format = null)
        {
            object result = Eval(expression, format);
            // A string is itself an IEnumerable of chars, so it is wrapped as a single item
            // instead of being split.
            if (result is IEnumerable resultAsEnum && result.GetType() != typeof(string))
            {
                return resultAsEnum;
            }

            return new[] { result };
        }

        public string EvalAsString(string expression, Func<object, object> format = null)
        {
            var result = Eval(expression, format);
            return result.ToString();
        }

        public IEnumerable<T> EvalAsEnumerable<T>(string expression, Func<object, object> format = null)
        {
            return EvalAsEnumerable(expression, format).Cast<T>();
        }
    }
}
