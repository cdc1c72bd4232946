/*
 * Returns the [Description] text of the enum member named value; a name with no such field or
 * attribute throws.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Obnevio.ImportAgent.Config.Utils
{
    static class DescriptionUtil
    {
        public static string GetDescription(Type type, string value)
        {
            return ((DescriptionAttribute)type.GetField(value)
            .GetCustomAttributes(typeof(DescriptionAttribute), false)
            .FirstOrDefault()).Description;
        }
    }
}
