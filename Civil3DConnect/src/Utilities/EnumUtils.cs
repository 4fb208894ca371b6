/*
 * Lets enum members carry a display label through NameAttribute. GetDisplayName returns that
 * label, or the member's ToString text when there is none.
 */
using System;
using System.Linq;
namespace Civil3DConnect.Utilities
{

    internal static class EnumUtils
    {
        public static string GetDisplayName(this Enum en)
        {
            var type = en.GetType();
            // Undefined values and combined flag values match no member, so they also fall back to
            // ToString.
            var memInfo = type.GetMember(en.ToString()).FirstOrDefault(m => m.DeclaringType == type);
            var attrs = memInfo?.GetCustomAttributes(typeof(NameAttribute), false);
            if (attrs == null || !attrs.Any())
            {
                return en.ToString();
            }
            return ((NameAttribute)attrs[0]).Name;
        }
    }

    internal class NameAttribute : Attribute
    {
        public string Name { get; }

        public NameAttribute(string name)
        {
            Name = name;
        }
    }
}
