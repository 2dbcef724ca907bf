using System;

namespace DotNet.Utilities
{
    /// <summary>
    /// 结果类型
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String,
        /// <summary>
        /// Byte
        /// </summary>
        Byte
    }
}

namespace DotNet.Utilities
{
    /// <summary>
    /// Post数据类型
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String,
        /// <summary>
        /// Byte[]
        /// </summary>
        Byte,
        /// <summary>
        /// 文件路径
        /// </summary>
        FilePath
    }
}
