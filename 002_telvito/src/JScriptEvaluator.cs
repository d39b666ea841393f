namespace telvito
{
    /// <summary>
    /// Evaluates an expression as JScript's eval does, with Jint's JavaScript engine: the result is
    /// the value of the last statement, a double, a boolean or a string (null for undefined). A bad
    /// expression throws.
    /// </summary>
    public class JScriptEvaluator
    {
        public object Eval(string expr)
        {
            return new Jint.Engine().Evaluate(expr).ToObject();
        }
    }
}
