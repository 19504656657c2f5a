/*
 * Holds one process-wide instance of T, set once at startup and read everywhere after.
 */
namespace EVMETOR.Core
{
    public class Singleton<T>
    {
        public static T Instance { get; set; }
    }
}
