/*
 * Turns an optional ProtoExpression into a typed value. IsNullOrEmpty decides whether there is
 * anything to evaluate. Each EvaluateOrDefault overload either runs RPNEvaluate, with or without
 * an evaluation context, and casts the result to the default argument's type, or returns that
 * default without evaluating. The overload is picked by the default's static type, so passing 0
 * selects the int version and 0f the float one.
 */
using UnityEngine;

public static class ProtoExpressionExtensions
{
    public static bool IsNullOrEmpty(this ProtoExpression expr)
    {
        // Short-circuits, so rpnStream is read only when expr is non-null; a null expr, a null
        // stream or a zero-length stream all count as empty.
        return !(expr != null && expr.rpnStream != null && expr.rpnStream.Length > 0);
    }
    /// <summary>
    /// As an extension method this can be called on a null expr, which yields defaultIfEmpty
    /// instead of throwing; for example, a stream of length 0 returns the default and RPNEvaluate
    /// never runs.
    /// </summary>
    public static bool EvaluateOrDefault(this ProtoExpression expr, bool defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                (bool)expr.RPNEvaluate() :
                defaultIfEmpty;
    }
    /// <summary>
    /// evalContext is used only when the expression is evaluated; on empty input it is ignored.
    /// </summary>
    public static bool EvaluateOrDefault(this ProtoExpression expr, bool defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                (bool)expr.RPNEvaluate(evalContext) :
                defaultIfEmpty;
    }
    public static int EvaluateOrDefault(this ProtoExpression expr, int defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                (int)expr.RPNEvaluate() :
                defaultIfEmpty;
    }
    public static int EvaluateOrDefault(this ProtoExpression expr, int defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                (int)expr.RPNEvaluate(evalContext) :
                defaultIfEmpty;
    }
    public static long EvaluateOrDefault(this ProtoExpression expr, long defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                (long)expr.RPNEvaluate() :
                defaultIfEmpty;
    }
    public static long EvaluateOrDefault(this ProtoExpression expr, long defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                (long)expr.RPNEvaluate(evalContext) :
                defaultIfEmpty;
    }
    public static float EvaluateOrDefault(this ProtoExpression expr, float defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                (float)expr.RPNEvaluate() :
                defaultIfEmpty;
    }
    public static float EvaluateOrDefault(this ProtoExpression expr, float defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                (float)expr.RPNEvaluate(evalContext) :
                defaultIfEmpty;
    }
    public static double EvaluateOrDefault(this ProtoExpression expr, double defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                (double)expr.RPNEvaluate() :
                defaultIfEmpty;
    }
    public static double EvaluateOrDefault(this ProtoExpression expr, double defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                (double)expr.RPNEvaluate(evalContext) :
                defaultIfEmpty;
    }
    /// <summary>
    /// The result is cast to CommonExpressionType and passed to WellezoConvert.ToStringInvariant
    /// for its text, rather than cast straight to string.
    /// </summary>
    public static string EvaluateOrDefault(this ProtoExpression expr, string defaultIfEmpty)
    {
        return !expr.IsNullOrEmpty() ?
                WellezoConvert.ToStringInvariant((CommonExpressionType)expr.RPNEvaluate()) :
                defaultIfEmpty;
    }
    public static string EvaluateOrDefault(this ProtoExpression expr, string defaultIfEmpty, ProtoExpressionEvalContext evalContext)
    {
        return !expr.IsNullOrEmpty() ?
                WellezoConvert.ToStringInvariant((CommonExpressionType)expr.RPNEvaluate(evalContext)) :
                defaultIfEmpty;
    }
}
