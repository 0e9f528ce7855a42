namespace Misarel.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class ReflectionHelper
    {
        /// <summary>
        /// Атрибут члена или null, если его нет
        /// </summary>
        public static A GetAttribute<A>(MemberInfo member, bool inherit) where A : Attribute
        {
            return member == null ? null : (A)Attribute.GetCustomAttribute(member, typeof(A), inherit);
        }

        /// <summary>
        /// Все атрибуты типа
        /// </summary>
        public static IEnumerable<A> GetAttributes<A>(Type type, bool inherit) where A : Attribute
        {
            return type.GetCustomAttributes(typeof(A), inherit).Cast<A>();
        }

        /// <summary>
        /// Наследники типа из его сборки: indirect - и непрямые, noAbstract - без абстрактных
        /// </summary>
        public static IEnumerable<Type> GetDerivedTypes(Type baseType, bool indirect, bool noAbstract)
        {
            return baseType.Assembly.GetTypes()
                .Where(t => t.IsClass && t != baseType)
                .Where(t => indirect ? baseType.IsAssignableFrom(t) : t.BaseType == baseType)
                .Where(t => !noAbstract || !t.IsAbstract);
        }
    }
}
