/*
 * WPF validation rule that rejects input longer than MaxLength characters; null counts as empty.
 */
using System.Windows.Controls;

namespace EVMETOR.Food.Tools.Rules
{
    public class MaxLengthValidationRule : ValidationRule
    {
        /// <summary>
        /// 最大长度
        /// </summary>
        public int MaxLength { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string message = value == null ? string.Empty : value.ToString();

            // Length counts UTF-16 characters, so a Chinese character counts as one. An unset
            // MaxLength is 0, which rejects any non-empty input.
            if (message.Length > MaxLength)
            {
                return new ValidationResult(false, $"最大录入字符数不能超过:{MaxLength}个");
            }
            return new ValidationResult(true, string.Empty);
        }
    }
}
