namespace Ride.sync_scale
{
    /// <summary>
    /// 执行秤同步的进度条协议
    /// </summary>
    /// <param name="suc_count">成功次数</param>
    /// <param name="fail_count">失败次数</param>
    /// <param name="total">总需要同步的次数</param>
    public delegate void SyncProgressAction(int suc_count, int fail_count, int total);


    /// <summary>
    /// Same counts as SyncProgressAction, plus scale_id so progress from several scales can be told
    /// apart.
    /// </summary>
    public delegate void SyncProgressActionWithId(string scale_id, int suc_count, int fail_count, int total);
}
