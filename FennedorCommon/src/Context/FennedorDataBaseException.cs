namespace Fennedor.Common.Context
{
    using System;

    /// <summary>
    /// 跟数据库相关的异常类
    /// </summary>
    [Serializable]
    public class FennedorDataBaseException : FennedorException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FennedorDataBaseException()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">错误消息</param>
        public FennedorDataBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">错误消息</param>
        /// <param name="inner">内部异常</param>
        public FennedorDataBaseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
