/*
 * Argument checks that throw ArgumentNullException or ArgumentException, naming the parameter read
 * from a lambda such as () => stream.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;

[DebuggerStepThrough]
internal static class Guard
{
    public static void NotNull<T>(Expression<Func<T>> reference, T value)
    {
        if (value == null)
            throw new ArgumentNullException(GetParameterName(reference), "Parameter cannot be null.");
    }

    public static void NotNullOrEmpty(Expression<Func<string>> reference, string value)
    {
        NotNull(reference, value);
        // NotNull runs first, so Length is never read on null.
        if (value.Length == 0)
            throw new ArgumentException("Parameter cannot be empty.", GetParameterName(reference));
    }

    public static void IsValid<T>(Expression<Func<T>> reference, T value, Func<T, bool> validate, string message)
    {
        if (!validate(value))
            throw new ArgumentException(message, GetParameterName(reference));
    }

    /// <summary>
    /// The message is formatted only when validation fails.
    /// </summary>
    public static void IsValid<T>(Expression<Func<T>> reference, T value, Func<T, bool> validate, string format, params object[] args)
    {
        if (!validate(value))
            throw new ArgumentException(string.Format(format, args), GetParameterName(reference));
    }

    /// <summary>
    /// The lambda body must be a plain member access, as a captured parameter is: () =&gt; stream
    /// gives "stream". Any other body leaves member null, and the next line throws
    /// NullReferenceException.
    /// </summary>
    private static string GetParameterName(Expression reference)
    {
        var lambda = reference as LambdaExpression;
        var member = lambda.Body as MemberExpression;
        return member.Member.Name;
    }
}
