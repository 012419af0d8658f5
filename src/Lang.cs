/// <summary>
/// Keeps user-facing message text in static string fields.
/// </summary>
public class Lang
{
    public static string str0003 = "网络连接失败，请检查网络设置后重试";
}
