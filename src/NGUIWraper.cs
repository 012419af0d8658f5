using SLua;

/// <summary>
/// The GameObject of an NGUI widget, handed to Lua.
/// </summary>
[CustomLuaClass]
public class NGUIWraper : GameObjectWraper
{
}
