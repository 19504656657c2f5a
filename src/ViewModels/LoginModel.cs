/*
 * Holds login input; AppCode is fixed and read-only, so every login sends the same application
 * code.
 */
namespace EVMETOR.Food.Tools.ViewModels
{
    public class LoginModel:BaseViewModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AppCode
        {
            get { return "isscyms3"; }
        }
        public string TokenCode { get; set; }       
    }
}
