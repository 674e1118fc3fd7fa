/*
 * Offers linear membership checks over string lists and WPF item collections, one by exact match
 * and two by case-insensitive substring.
 */
using System.Windows.Controls;

namespace Shoreline_Tracer_Library
{
    public static class ClassContains
    {
        public static bool ValuesXY(List<string> values, string item)
        {
            foreach (var value in values)
            {
                // Uses ordinal, case-sensitive equality, so "ab" does not match "AB".
                if (value == item) return true;
            }

            return false;
        }

        public static bool IgnoreCase(List<string> values, string item)
        {
            foreach (var value in values)
            {
                // Matches when item appears anywhere inside an entry, so "sea" matches "Seaside".
                if (value.Contains(item, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        public static bool IgnoreCase(ItemCollection values, string item)
        {
            foreach (var value in values)
            {
                if (value != null)
                {
                    // Items that are not strings, such as ComboBoxItem objects, are skipped and
                    // never match.
                    if (value is string str && str.Contains(item, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }

            return false;
        }
    }
}
