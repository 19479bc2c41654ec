namespace IxteRix.ProcessMessageManagement
{
    /// <summary>
    /// 消息内容的类型，发送时放在 COPYDATASTRUCT.dwData 中
    /// </summary>
    public enum MessageType
    {
        Text,
        Binary,
        Json
    }

    /// <summary>
    /// 指令类型
    /// </summary>
    public enum MessageCommand
    {
        Unknow,
        Notice,
        Operation,
        Respond
    }

    /// <summary>
    /// 通知指令的内容
    /// </summary>
    public enum CommandNotice
    {
    }

    /// <summary>
    /// 操作指令的内容
    /// </summary>
    public enum CommandOperation
    {
    }
}
