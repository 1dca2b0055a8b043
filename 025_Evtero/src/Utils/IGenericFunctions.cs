namespace Evtero.Utils
{
    /// <summary>
    /// A function with a non-generic form and a form per type argument, so that Type2Generic can
    /// call the generic form for a type known only at run time.
    /// </summary>
    public interface IGenericFunctions<TContext, TResult>
    {
        TResult Function(TContext context);

        TResult Function<T>(TContext context);
    }
}
