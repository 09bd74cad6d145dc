// Plain stand-in for the Unity engine, which is not rebuilt: names a component type that must be added before the one it marks.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            RequiredComponent = requiredComponent;
        }

        public Type RequiredComponent { get; }
    }
}
