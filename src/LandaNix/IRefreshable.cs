using System;

namespace LandaNix
{
    /// <summary>
    /// ThirdLevelMenuButtonDialog 加载后刷新其内容。
    /// </summary>
    public interface IRefreshable
    {
        void Refresh(Action completedCallback = null);
    }
}
