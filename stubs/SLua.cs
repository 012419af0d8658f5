// Stand-in for SLua's export attribute (SLua itself is not used: the Lua VM here is NLua).
namespace SLua
{
    public class CustomLuaClassAttribute : System.Attribute { }
}
