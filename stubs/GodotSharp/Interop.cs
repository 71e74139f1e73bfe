// Stand-in for the engine-interop pieces that the game's plug-in initializer (src/GodotPlugins/Game/Main.cs)
// names. There is no native engine: the calls only record what the real ones would hand over.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Godot.NativeInterop
{
    public enum godot_bool : byte { False = 0, True = 1 }

    public static class NativeFuncs
    {
        public static void Initialize(IntPtr unmanagedCallbacks, int unmanagedCallbacksSize) { }
    }

    public class GodotDllImportResolver
    {
        private readonly IntPtr godotDllHandle;
        public GodotDllImportResolver(IntPtr godotDllHandle) { this.godotDllHandle = godotDllHandle; }
        public IntPtr OnResolveDllImport(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) => godotDllHandle;
    }
}

namespace Godot.Bridge
{
    public struct ManagedCallbacks
    {
        public static void Create(IntPtr outManagedCallbacks) { }
    }

    public static class ScriptManagerBridge
    {
        /// <summary>The script classes found in the game assembly, by name.</summary>
        public static readonly Dictionary<string, Type> Scripts = new();

        public static void LookupScriptsInAssembly(Assembly assembly)
        {
            foreach (var t in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GodotObject)) && !t.IsAbstract))
                Scripts[t.Name] = t;
        }
    }
}
