/*
 * Runs when the engine starts the game's managed side: it routes the engine assembly's native
 * imports through the passed library handle, loads the unmanaged callback table, fills in the
 * managed callbacks and registers this assembly's scripts.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;

namespace GodotPlugins.Game;

internal static class Main
{
    [UnmanagedCallersOnly(EntryPoint = "godotsharp_game_main_init")]
    private static godot_bool InitializeFromGameProject(IntPtr godotDllHandle, IntPtr outManagedCallbacks, IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
    {
        try
        {
            DllImportResolver dllImportResolver = new GodotDllImportResolver(godotDllHandle).OnResolveDllImport;

            var godotAssembly = typeof(Godot.GodotObject).Assembly;

            NativeLibrary.SetDllImportResolver(godotAssembly, dllImportResolver);

            NativeFuncs.Initialize(unmanagedCallbacks, unmanagedCallbacksSize);

            ManagedCallbacks.Create(outManagedCallbacks);
            ScriptManagerBridge.LookupScriptsInAssembly(typeof(Main).Assembly);

            return godot_bool.True;
        }
        catch (Exception e)
        {
            // Failures are printed and returned as false, since an exception must not escape a
            // method called from native code.
            Console.Error.WriteLine(e);

            return godot_bool.False;
        }
    }
}
