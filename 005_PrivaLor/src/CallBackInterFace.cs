/// <summary>
/// CallBackInterFace(命令接口)
/// </summary>
public interface CallBackInterFace
{
    /// <summary>
    /// equalsContent
    /// </summary>
    /// <param name="newCode">newCode</param>
    /// <returns>boolen</returns>
    bool equalsContent(CodeStruct newCode);
}
