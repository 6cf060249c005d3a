using System.Linq;
using Utils;

namespace ElveRen.OutlookOriented
{
    public static class ChangesHelper
    {
        /// <summary>
        /// True when both objects hold the same text in every named property (null counts as "").
        /// </summary>
        public static bool Compare(object first, object second, string[] properties)
        {
            var comHelper = new COMHelper();
            return properties.All(x => (comHelper.GetProperty(first, x) ?? "").ToString() == (comHelper.GetProperty(second, x) ?? "").ToString());
        }
    }
}
