/*
 * Validates operator logins and loads an operator's menu permissions through the MemberTool
 * endpoints at the AppConfig WebAddress, unwrapping the APIResult envelope. Both calls escape
 * query values with EncodeQueryValue and log failures, turning them into a message string or null
 * instead of an exception.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.Models;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace EVMETOR.Food.Tools.Business
{
    public class UserService : IUserService
    {

        public UserService()
        {
        }

        /// <summary>
        /// Same escaping as the member service: null becomes an empty parameter, and other values
        /// are converted with ToString and percent-escaped.
        /// </summary>
        private static string EncodeQueryValue(object value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value.ToString());
        }
        /// <summary>
        /// Returns a message rather than a bool: the literal "成功" on success, the server's Msg on a
        /// rejected login, a fixed wrong-credentials text on an empty response and an exception
        /// text on failure. Callers must compare against "成功" to detect success.
        /// </summary>
        public string ValidateUserLogin(LoginModel model)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/ValidateUserLogin?operid={1}&pwd={2}", Singleton<AppConfig>.Instance.WebAddress,EncodeQueryValue(model.UserName),EncodeQueryValue(model.Password));
                var result = EVMETOR.Food.Tools.Utils.WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        return "成功";
                    }
                    return rs.Msg;
                }
                return "用户名或密码不正确！";
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ValidateUserLogin发生异常！");
                return  string.Format("用户名或密码验证时发生异常！原因：{0}",ex.Message);
            }
          
        }
        /// <summary>
        /// Returns null when the request fails, State is false, Data is null or the menu list is
        /// empty; a non-empty list comes from the JSON round-trip of Data.
        /// </summary>
        public IList<MenuModel> GetUserPermissions(string operId)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetUserPermissions?operid={1}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(operId));
                var result = EVMETOR.Food.Tools.Utils.WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State && rs.Data!=null)
                    {
                        IList<MenuModel> models = JsonConvert.DeserializeObject<IList<MenuModel>>(JsonConvert.SerializeObject(rs.Data));
                        if (models != null && models.Count>0)
                        {
                            
                            return models;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetUserPermissions发生异常！");
            }
            return null;
        }
    }
}
