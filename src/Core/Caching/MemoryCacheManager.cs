namespace EVMETOR.Core.Caching
{
    /// <summary>
    /// 内存缓存
    /// </summary>
    public class MemoryCacheManager : ICacheManager
    {
    }
}
