// Stand-in for the game's helper library (HG): the namespace the mod imports.
namespace HG
{
    public static class ArrayUtils
    {
    }
}
