namespace Fennedor.Common.Context
{
    using System;

    /// <summary>
    /// 对象映射异常类
    /// </summary>
    [Serializable]
    public class FennedorMapException : FennedorException
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FennedorMapException()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">错误消息</param>
        public FennedorMapException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">错误消息</param>
        /// <param name="inner">内部异常</param>
        public FennedorMapException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
