/*
 * Converts an object to a requested type and yields the type's default value instead of throwing
 * when conversion fails.
 */
using System;

namespace LorsaLin.AppAssist
{
    sealed class Helper_Converter
    {
        public static T GetValueOrDefault<T>(object value)
        {
            if (value == null) return default(T);
            TryParse(value, out T parsedValue);
            return parsedValue;
        }

        public static bool TryParse<T>(object obj, out T result)
        {
            result = default(T);

            if (obj == null) return false;

            TypeCode typeCode = Type.GetTypeCode(obj.GetType());

            if (typeCode == TypeCode.DBNull || typeCode == TypeCode.Empty)
                return false;

            // A value that is already the target type is returned as is, so a string needs no
            // conversion to string.
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }

            try
            {
                // Invariant culture makes "1.5" become 1.5f on any machine. For "abc" to float the
                // conversion throws inside, so the result stays 0 and false is returned.
                result = (T)Convert.ChangeType(obj, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
