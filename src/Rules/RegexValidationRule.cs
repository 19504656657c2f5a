/*
 * WPF validation rule that checks text against Pattern, with blank input handled separately
 * through Required. Null and whitespace-only values count as blank: they fail with MissingMessage,
 * or a default message, when required, and otherwise pass without the pattern being tried.
 * Non-blank text passes when Regex.IsMatch finds the pattern anywhere in it, so ^ and $ are needed
 * to require a whole-value match.
 */
using System.Windows.Controls;

namespace EVMETOR.Food.Tools.Rules
{
    public class RegexValidationRule : ValidationRule
    {
        /// <summary>
        /// 验证正则表达式
        /// </summary>
        public string Pattern { get; set; }
        /// <summary>
        /// 是否必填
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// 为空时的提示消息
        /// </summary>
        public string MissingMessage { get; set; }
        /// <summary>
        /// 格式不正确时的提示消息
        /// </summary>
        public string ErrorMessage { get; set; }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            bool result = false;
            string message = string.Empty;
            string valueStr = value == null ? string.Empty : value.ToString();
            if (string.IsNullOrWhiteSpace(valueStr))
            {
                if (Required)
                {
                    message = string.IsNullOrEmpty(MissingMessage) ? "该项为必填项!" : MissingMessage;
                    result = false;
                }
                else
                {
                    result = true;
                }

            }
            else
            {
                // Pattern must be set whenever non-blank input can reach this line, because a null
                // pattern makes Regex.IsMatch throw ArgumentNullException.
                result = System.Text.RegularExpressions.Regex.IsMatch(valueStr, Pattern);
                if (!result)
                {
                    message = string.IsNullOrEmpty(ErrorMessage) ? "输入的内容格式不正确!" : ErrorMessage;
                }
            }
            return new ValidationResult(result, message);
        }
    }
}
