using System;

namespace Material.Common
{
    public static class StringExtension
    {
        /// <summary>
        /// A new GUID in the Guid.ToString format given ("" = "D").
        /// </summary>
        public static string GetGUID(this string format)
        {
            return Guid.NewGuid().ToString(format);
        }
    }
}
