/// <summary>
/// Three shader detail levels, LOW to HIGH, with values 0 to 2.
/// </summary>
public class ShaderLod
{
    public enum LEVEL_OF_DETAIL
    {
        LOW,
        MIDDLE,
        HIGH
    }
}
