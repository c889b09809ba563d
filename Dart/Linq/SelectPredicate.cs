/*
 * Delegate testing one T value and returning a bool.
 */
namespace Dart.Linq
{
    public delegate bool SelectPredecate<T>(T t);
}
