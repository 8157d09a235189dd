namespace LandaNix
{
    /// <summary>
    /// ThirdLevelMenuButtonDialog 加载后用传入的数据初始化其内容。
    /// </summary>
    public interface IInitializable
    {
        void Initialize(object data);
    }
}
