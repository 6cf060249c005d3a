using System;
using System.Reflection;

namespace Utils
{
    /// <summary>
    /// Late-bound access to item properties and methods, so the same code serves COM items and
    /// plain objects alike.
    /// </summary>
    public class COMHelper
    {
        private const BindingFlags PublicInstance = BindingFlags.Public | BindingFlags.Instance;

        public object GetProperty(object target, string name)
        {
            var property = target.GetType().GetProperty(name, PublicInstance);
            if (property != null)
            {
                return property.GetValue(target);
            }
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);
        }

        /// <summary>
        /// A value of another type is converted to the property's type first (numbers to enums,
        /// strings to dates and numbers), as a COM call would coerce it.
        /// </summary>
        public void SetProperty(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name, PublicInstance);
            if (property == null)
            {
                target.GetType().InvokeMember(name, BindingFlags.SetProperty, null, target, new[] { value });
                return;
            }
            property.SetValue(target, coerce(value, property.PropertyType));
        }

        public void InvokeMethodSave(object target)
        {
            target.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, target, null);
        }

        private static object coerce(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
            {
                return value is string text
                    ? Enum.Parse(underlying, text)
                    : Enum.ToObject(underlying, Convert.ToInt32(value));
            }
            if (underlying == typeof(string))
            {
                return value.ToString();
            }
            return Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
