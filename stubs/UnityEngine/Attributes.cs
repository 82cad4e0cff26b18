// Stand-in for the Unity engine: the attributes scripts carry (plain C#, no engine).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
