using System;
using System.Text;
using Newtonsoft.Json;

namespace Utils
{
    /// <summary>
    /// Renders objects as text for the log.
    /// </summary>
    public static class ObjectDumperEx
    {
        /// <summary>
        /// Lists the named properties as "Name: value"; a property that cannot be read shows the
        /// error's message instead.
        /// </summary>
        public static string DumpCom(this object target, string[] properties)
        {
            var comHelper = new COMHelper();
            var sb = new StringBuilder();
            foreach (var property in properties)
            {
                object value;
                try
                {
                    value = comHelper.GetProperty(target, property);
                }
                catch (Exception exception)
                {
                    value = "<" + (exception.InnerException ?? exception).Message + ">";
                }
                sb.Append(property).Append(": ").Append(value).Append("; ");
            }
            return sb.ToString();
        }

        public static string DumpJson(this object target)
        {
            return JsonConvert.SerializeObject(target);
        }
    }
}
