/*
 * Checks an operator's login, returning a message that Login compares with 成功, and gives the
 * operator's menus.
 */
using EVMETOR.Food.Tools.ViewModels;
using System.Collections.Generic;

namespace EVMETOR.Food.Tools.Business
{
    /// <summary>
    /// 操作员服务
    /// </summary>
    public interface IUserService
    {
        string ValidateUserLogin(LoginModel model);
        IList<MenuModel> GetUserPermissions(string operId);
    }
}
