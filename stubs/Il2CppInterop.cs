/*
 * Stand-in for Il2CppInterop, the library that wraps the game's native IL2CPP objects: a base
 * whose Pointer is unique per object, TryCast, the runtime type, and delegate conversion.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static nint _lastPointer;

        /// <summary>Stands for the native address: taken from a counter, so no two objects share one.</summary>
        public nint Pointer { get; internal set; } = NextPointer();

        internal static nint NextPointer() => ++_lastPointer;

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate @delegate) where T : Delegate
            => (T)Delegate.CreateDelegate(typeof(T), @delegate.Target, @delegate.Method);
    }
}
