using System.Text.RegularExpressions;

namespace LedPublice
{
    /// <summary>
    /// 正则表达式辅助类
    /// </summary>
    public static class RegexHelper
    {
        #region IsMatch
        /// <summary>
        /// 判断字符串是否匹配正则表达式
        /// </summary>
        /// <param name="input">要判断的字符串</param>
        /// <param name="pattern">正则表达式</param>
        /// <returns>true:匹配 false:不匹配</returns>
        public static bool IsMatch(string input, string pattern)
        {
            return Regex.IsMatch(input, pattern);
        }
        #endregion
    }
}
