/*
 * Generic server reply: Msg text and a Data payload of type T, with IsSuccess derived from Code
 * alone.
 */
namespace LandaNix.Model
{
    /// <summary>
    /// 服务器应答：Code 为 0 表示成功。
    /// </summary>
    public class BaseModel<T>
    {
        public int Code { get; set; }

        public string Msg { get; set; }

        public T Data { get; set; }

        public bool IsSuccess
        {
            get { return this.Code == 0; }
        }
    }
}
