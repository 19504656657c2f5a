namespace EVMETOR.Core.Caching
{
    /// <summary>
    /// 缓存
    /// </summary>
    public interface ICacheManager
    {
    }
}
