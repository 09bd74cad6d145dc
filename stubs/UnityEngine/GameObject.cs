// Plain stand-in for the Unity engine, which is not rebuilt: the host's part. AddComponent first adds the components that the
// type's RequireComponent attributes name, then calls the new component's Awake; SendMessage calls a method by
// name on every component, as the engine does for each frame's LateUpdate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);

        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
                component.GetType().GetMethod(methodName, AnyInstance, Type.EmptyTypes)?.Invoke(component, null);
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Exists(c => required.RequiredComponent.IsInstanceOfType(c)))
                    AddComponent(required.RequiredComponent);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            type.GetMethod("Awake", AnyInstance, Type.EmptyTypes)?.Invoke(component, null);
            return component;
        }
    }
}
