/*
 * The JSON envelope the member web service returns, and that WebHelper builds itself on failure.
 * Data is left as object so each caller converts it to the type it needs.
 */
using Newtonsoft.Json;
using EVMETOR.Food.Tools.Utils;

namespace EVMETOR.Food.Tools.Models
{
    public class APIResult
    {
        /// <summary>
        /// 执行状态：true=成功
        /// </summary>
        public bool State { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 结果
        /// </summary>
        public object Data { get; set; }
    }
}
