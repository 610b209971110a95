using System;
using System.ComponentModel;
using System.Reflection;

namespace LORRAVIA
{
    public class EnumViewConverter
    {
        /// <summary>
        /// The enum value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }
    }
}
