/*
 * Delegate taking a params array of T0 and returning TR.
 */
namespace Dart.Linq
{
    public delegate TR FuncParams<T0, TR>(params T0[] t);
}
