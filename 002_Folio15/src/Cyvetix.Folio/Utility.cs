using System;
using System.Text.RegularExpressions;

namespace Cyvetix.Folio
{
    public static class Utility
	{
        ///
        ///  Singular/Plural logic
        ///
        public static string PluralizeCount(int count, string singularText, string pluralText)
        {
            // Only exactly 1 takes the singular: 0 gives "0 items" and -1 gives "-1 items".
            if (count == 1)
            {
                return (count.ToString() + " " + singularText);
            }
            else
            {
                return (count.ToString() + " " + pluralText);
            }
        }

        //
        //  Removes non-alphanumeric characters, except for spaces, then replaces spaces with underscores and lowercases the result. 
        //  This is used to convert provider names (i.e., "Misc Provider Name") to 
        //  Module Log Images names (i.e., "misc_provider_name")
        //
		public static string StripNonAlphaNumericAndSpaces(string value, string defaultValue="empty")
		{
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Drops everything except ASCII letters, digits and spaces, so "Café Co." becomes
            // "caf_co". Each space maps to one underscore. Input made only of symbols returns "",
            // not defaultValue.
            string pattern = "[^a-zA-Z0-9 ]";
			Regex rgx = new Regex(pattern);
			return rgx.Replace(value, "").Replace(" ", "_").ToLower();
		}

        public static string Capitalize(string input)
        {
            if (string.IsNullOrEmpty(input)) 
            {
                return "";
            }
            // Upper-cases only the first character and leaves the rest unchanged, so "hELLO"
            // becomes "HELLO".
            return String.Format("{0}{1}", input.Substring(0, 1).ToUpper(), String.Join("", input.Substring(1)));
        }
	}
}
