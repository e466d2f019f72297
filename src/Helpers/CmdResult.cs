/*
 * Carries a command outcome: Code classifies it, Data holds the tool's standard output and Message
 * holds its error text or an exception message.
 */
namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// 命令执行结果
/// </summary>
internal class CmdResult
{
    /// <summary>
    /// 返回码
    /// </summary>
    public CmdErrCode Code { get; set; }

    /// <summary>
    /// 消息内容
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// 附加数据
    /// </summary>
    public string Data { get; set; }

    /// <summary>
    /// Leaves Message null.
    /// </summary>
    public CmdResult(CmdErrCode code, string data)
    {
        Code = code;
        Data = data;
    }
    public CmdResult(CmdErrCode code, string data, string message)
    {
        Code = code;
        Data = data;
        Message = message;
    }
}
