/*
 * Null-propagating helper that returns null for a null receiver and otherwise returns getf's
 * result.
 */
using System;

namespace pellenix.publisher.plugins
{
    public static class TypeExtensions
    {
        public static Y Safe<T, Y>(this T el, Func<T, Y> getf) where Y : class
        {
            return (object)el == null ? null : getf(el);
        }
    }
}
