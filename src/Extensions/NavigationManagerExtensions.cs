/*
 * Reads one query-string parameter from the current address and converts it to int, string or
 * decimal. The address goes through ToAbsoluteUri so that its Query part can be parsed. Any other
 * T, a missing key or a failed parse gives default(T) and false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace BelraNo.Client.Extensions;

public static class NavigationManagerExtensions
{
    public static bool TryGetQueryString<T>(this NavigationManager navManager, string key, out T value)
    {
        // The address is turned into a Uri so that its query can be read.
        var uri = navManager.ToAbsoluteUri(navManager.Uri);
        
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue(key, out var valueFromQueryString))
        {
            // A non-numeric value for int, such as "?id=abc", fails TryParse and falls through the
            // string and decimal checks, ending in false with value 0.
            if (typeof(T) == typeof(int) && int.TryParse(valueFromQueryString, out int valueAsInt))
            {
                value = (T)(object)valueAsInt;
                return true;
            }

            if (typeof(T) == typeof(string))
            {
                // StringValues.ToString joins repeated keys with commas, so "?k=a&k=b" yields
                // "a,b".
                value = (T)(object)valueFromQueryString.ToString();
                return true;
            }

            // decimal.TryParse without a culture uses the current culture, so whether "1.5" parses
            // depends on its decimal separator.
            if (typeof(T) == typeof(decimal) && decimal.TryParse(valueFromQueryString, out decimal valueAsDecimal))
            {
                value = (T)(object)valueAsDecimal;
                return true;
            }
        }

        value = default;
        return false;
    }
}
