using System;

public class SystemTime
{
    /// <summary>
    /// Milliseconds since 1970 (UTC).
    /// </summary>
    public static long NowMillisecond
    {
        get
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
