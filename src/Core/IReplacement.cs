#region Using Directives


using BRABEREN.Management;

#endregion Using Directives

namespace BRABEREN.Core
{
    public interface IReplacement
    {
        /// <summary>
        /// 替身(控件板上对象)的专用索引值
        /// 该值并不随下线而改变
        /// 当存在数据库连接时，将参考数据库连接中相应数据产生索引值
        /// 当不存在连接时，将使用常规方法予以创建
        /// </summary>
        long Key { get; }

        /// <summary>
        /// 为了避免启用数据库导致不能下线的情况：
        ///     当数据处于缓存态（可能存在对应数据库记录，且本地存储未更新到数据库的状态）
        ///     直接建立数据库连接，不再处理缓存
        /// </summary>
        /// <returns>数据插入结果</returns>
        DataInsertMode DumpOut(Initiator Initiator, DataPersistenceState RootState = DataPersistenceState.Formal, object dbinfo = null);

        /// <summary>
        /// 断开连接
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// 销毁，将替身销毁
        /// </summary>
        void Discard();

        /// <summary>
        /// 数据拷贝。
        /// 利用替身对象中蕴含的数据获取方法，将源对象的信息拷贝入当前对象
        /// 该方法暂定为仅拷贝实例，不拷贝连接关系，避免破坏替身对象独立性
        /// 如有必要可以修改该方法，改为数据拷贝过来后向源数据建立数据库连接
        /// </summary>
        /// <param name="source">克隆源</param>
        /// <param name="Connect2Source">是否关联数据库</param>
        void DataClone(IReplacement source, bool Connect2Source);

        /// <summary>
        /// 设置当前数据的数据库相关的信息
        /// 1. 该方法仅供IPlug接口中方法SetDataBaseInformation调用
        /// </summary>
        void SetDataBaseInformation(object dbInfo);
    }

    /// <summary>
    /// The result of DumpOut: a record was added or modified, nothing was written, or the write
    /// failed.
    /// </summary>
    public enum DataInsertMode
    { 
        Add,
        Modify,
        Skip,
        Fail
    }

    /// <summary>
    /// 数据存储状态
    /// </summary>
    public enum DataPersistenceState
    {
        /// <summary>
        /// 纯内存的
        /// </summary>
        InMemoryOnly,

        /// <summary>
        /// 临时的（即不是格式化的output的状态）
        /// </summary>
        Temporary,

        /// <summary>
        /// 持久化存储
        /// </summary>
        Formal
    }
}
