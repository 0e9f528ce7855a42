namespace Misarel.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class EnumHelper
    {
        #region Статические методы

        /// <summary>
        /// Является ли перечисление флаговым
        /// </summary>
        /// <param name="type">Тип</param>
        /// <returns>Является ли перечисление флаговым</returns>
        public static bool IsFlagEnum(this Type type)
        {
            return !ReflectionHelper.GetAttribute<FlagsAttribute>(type, true).IsNull();
        }

        /// <summary>
        /// Является ли перечисление флаговым
        /// </summary>
        /// <returns>Является ли перечисление флаговым</returns>
        public static bool IsFlagEnum<E>() 
            where E : struct, IComparable, IFormattable, IConvertible
        {
            return IsFlagEnum(typeof(E));
        }

        /// <summary>
        /// Cписок значений перечисления
        /// </summary>
        /// <typeparam name="E">тип перечисления</typeparam>
        /// <returns>список значений</returns>
        public static E[] GetEnumValues<E>()
            where E : struct, IComparable, IFormattable, IConvertible
        {
            return (E[])Enum.GetValues(typeof(E));
        }

        /// <summary>
        /// Получение элемента перечисления по строковому значению
        /// </summary>
        public static E GetEnumValue<E>(string value, StringComparison stringComparison=StringComparison.InvariantCultureIgnoreCase)
            where E : struct, IComparable, IFormattable, IConvertible
        {
            // Returns default(E), usually the zero value, when no name matches, which can't be
            // told apart from a real zero member.
            return GetEnumValues<E>().FirstOrDefault(v => v.ToString().Equals(value,stringComparison));
        }

        /// <summary>
        /// Проверка элемента на существования по интовому значению
        /// </summary>
        /// <param name="intValue">интовое значение</param>
        public static bool IsEnumContainsIntValue<E>(int intValue)
            where E : struct, IComparable, IFormattable, IConvertible
        {
            // Convert.ToInt32 overflows for enums with values outside the int range.
            return GetEnumValues<E>().Any(v => Convert.ToInt32(v) == intValue);
        }

        /// <summary>
        /// Нахождение элемента перечислиения по его интовому значению
        /// </summary>
        /// <param name="intValue">интовое значение</param>
        public static E? GetEnumValueByIntValue<E>(int intValue)
            where E : struct, IComparable, IFormattable, IConvertible
        {
            // The check makes FirstOrDefault always find a match, so null means only "not found".
            if (IsEnumContainsIntValue<E>(intValue))
                return GetEnumValues<E>().FirstOrDefault(v => Convert.ToInt32(v) == intValue);

            return null;
        }

        /// <summary>
        /// Получение элемента перечисления по строковому значению
        /// </summary>
        public static E? GetEnumValueNull<E>(string value, StringComparison stringComparison = StringComparison.InvariantCultureIgnoreCase)
            where E : struct, IComparable, IFormattable, IConvertible
        {
            foreach(var v in GetEnumValues<E>())
                if (v.ToString().Equals(value, stringComparison))
                    return v;

            return null;
        }

        /// <summary>
        /// Получение информации о значении перечисления
        /// </summary>
        public static FieldInfo GetFieldInfo<E>(this E value)
            where E : struct, IComparable, IFormattable, IConvertible
        {
            // Returns null for combined flag values, whose ToString is a comma list, not one field
            // name.
            return typeof(E).GetField(value.ToString());
        }

        /// <summary>
        /// Атрибут значения
        /// </summary>
        public static A GetAttribute<E, A>(this E value)
            where E : struct, IComparable, IFormattable, IConvertible
            where A : Attribute
        {
            return ReflectionHelper.GetAttribute<A>(GetFieldInfo(value), true);
        }


        /// <summary>
        /// Перевод флагового значения в массив значений 
        /// </summary>
        public static F[] FlagToArray<F>(this F value)
            where F : struct, IComparable, IFormattable, IConvertible
        {
            // The unboxing cast works only for enums whose underlying type is int; others throw
            // InvalidCastException.
            var valueInt = (int)(object)value;
            return
                GetEnumValues<F>()
                .Cast<int>()
                .Where(i => i > 0)
                .Where(i => (i & valueInt) == i)
                .Cast<F>()
                .ToArray();
        }

        /// <summary>
        /// Является ли значение Флаговым
        /// </summary>
        public static bool IsEasyValue<F>(this F value)
            where F : struct, IComparable, IFormattable, IConvertible
        {
            // True only when exactly one bit is set, such as 4; 0 and 6 give false.
            return Convert.ToInt32(value).GetOneCount() == 1;
        }

        /// <summary>
        /// преобразовать в элементарные значения
        /// </summary>
        public static IEnumerable<F> ToFlagsValue<F>(this F value)
            where F : struct, IComparable, IFormattable, IConvertible
        {
            // ChangeType uses the enum's IConvertible to get its int value, the same as
            // Convert.ToInt32.
            var intValue = (int)Convert.ChangeType(value, typeof(int));
            return
                GetEnumValues<F>()
                .Where(IsEasyValue)
                .Select(v => (int)Convert.ChangeType(v, typeof(int)))
                .Where(i => i != 0)
                .Where(i => (i & intValue) == i)
                .Select(i => (F)Enum.ToObject(typeof(F), i));
        }

        /// <summary>
        /// Сумма часовых значений
        /// </summary>
        public static F SumFlags<F>(this IEnumerable<F> items)
            where F : struct, IComparable, IFormattable, IConvertible
        {
            // An empty sequence yields the zero value of F.
            if (items == null) throw new ArgumentNullException("items");
            return (F)(object)
                items
                    .Select(i => (int)(object)i) // выделили интовы значения
                    .Aggregate(0, (i1, i2) => i1 | i2); // выполнили операцию агрегации
        }

        #endregion
    }
}
