namespace EVMETOR.Core
{
    /// <summary>
    /// 启动时的初始化任务
    /// </summary>
    public interface IInitialization
    {
        void Initialize();
    }
}
