/*
 * Turns a pelladex.example link into its last slash-separated segment. Any other text gives an
 * empty string, and null or empty input is returned unchanged.
 */
using System.Linq;

namespace Resto.Front.Api.PellaDex.Extensions
{
    public static class StringExtensions
    {
        public static string GetCode(this string @string) 
        {
            if (string.IsNullOrEmpty(@string))
                return @string;
            
            // For example, ".../p/ABC" gives "ABC", while a trailing slash gives an empty string.
            return @string.Contains("pelladex.example")
                ? @string
                    .Split('/')
                    .LastOrDefault()
                : string.Empty;
        }
    }
}
