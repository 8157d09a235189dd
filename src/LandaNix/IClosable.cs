/*
 * Lets dialog content cancel its own closing by setting e.Cancel in Closing.
 */
using System.ComponentModel;

namespace LandaNix
{
    /// <summary>
    /// ThirdLevelMenuButtonDialog 关闭前通知其内容，内容可取消关闭。
    /// </summary>
    public interface IClosable
    {
        void Closing(CancelEventArgs e);
    }
}
