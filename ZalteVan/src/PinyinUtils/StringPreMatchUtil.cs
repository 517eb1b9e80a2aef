/*
 * Capitalizes first letters and picks a string pre-check from the option page's PreMatchType
 * setting: first character Chinese, any character Chinese, or accept everything.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZalteVan.PinyinUtils
{
    internal static class StringPreMatchUtil
    {
        internal static string CapitalizeLeadingCharacter(this string str)
        {
            // Null, empty or whitespace-only input yields an empty string rather than null.
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            if (char.IsLower(str[0]))
            {
                return char.ToUpper(str[0]).ToString() + str.Substring(1);
            }

            return str;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Func<string, bool> GetPreCheckPredicate()
        {
            // The setting is read on every call, so a changed option applies to the next predicate
            // fetched.
            switch (GlobalConfig.OptionPage.PreMatchType)
            {
                case OptionsPackage.PreMatchType.仅首字符:
                    return StartWithChinese;
                case OptionsPackage.PreMatchType.包含中文:
                    return ContainsChinese;
                default:
                    return _ => true;
            }
        }

        private static bool StartWithChinese(string value)
        {
            // Strings of 50 or more characters are rejected.
            if (!string.IsNullOrWhiteSpace(value) && value.Length < 50)
            {
                var firstChar = value[0];
                if (firstChar == '_')
                {
                    // With a leading underscore only the text after the last underscore is tested,
                    // e.g. "_a_中" checks '中', while "_abc_" leaves an empty segment and returns
                    // false.
                    value = value.Split('_').LastOrDefault();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return IsChinese(value[0]);
                    }
                }
                else
                {
                    return IsChinese(value[0]);
                }
            }
            return false;
        }

        private static bool ContainsChinese(string value)
        {
            // Uses the same under-50 length limit; one character in range is enough.
            return value.Length < 50 ? value.Any(x => IsChinese(x)) : false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsChinese(char value)
        {
            // Characters outside U+4E00 to U+9FD5, such as full-width punctuation, count as
            // non-Chinese.
            return value >= '\u4E00' && value <= '\u9FD5';
        }
    }
}
