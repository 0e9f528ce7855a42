/*
 * Null checks written as extension methods, which also work on a null receiver.
 */
namespace Misarel.Utils
{
    public static class ObjectHelper
    {
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }

        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
