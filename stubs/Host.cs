// Stand-in for the game, its mod loader, its framework and the loader's hooks: only the members
// that the mod and its start call. SDL itself is real.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using SDL2;

namespace Microsoft.Xna.Framework
{
    public struct Vector2 { }

    public struct Color { public byte R, G, B, A; }

    public class GameWindow
    {
        public IntPtr Handle;
        public string Title { get => SDL.SDL_GetWindowTitle(Handle); set => SDL.SDL_SetWindowTitle(Handle, value); }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D(int width, int height, Color[] pixels)
    {
        public int Width => width;
        public int Height => height;
        public void GetData(Color[] data) => pixels.CopyTo(data, 0);
    }
}

namespace Monocle
{
    public class Entity { public Scene Scene; }

    /// <summary>
    /// Sets Scene at once, unlike Monocle, where an added entity gets its Scene only when the scene
    /// next updates its entity lists.
    /// </summary>
    public class Scene { public void Add(Entity entity) => entity.Scene = this; }

    public class Engine
    {
        public static Engine Instance;
        public readonly GameWindow Window = new();

        public Engine()
        {
            SDL.SDL_Init(SDL.SDL_INIT_VIDEO);
            Window.Handle = SDL.SDL_CreateWindow("Celeste", 0, 0, 320, 180, 0);
            Instance = this;
        }
    }

    public class VirtualTexture { public Texture2D Texture_Safe; }

    public class MTexture(Texture2D texture)
    {
        public readonly VirtualTexture Texture = new() { Texture_Safe = texture };
    }

    public class Atlas : Dictionary<string, MTexture> { public bool Has(string path) => ContainsKey(path); }
}

namespace Celeste
{
    public class Player : Entity { }

    public class Trigger : Entity
    {
        /// <summary>
        /// Ignores both arguments, unlike the game's Trigger, which takes its position and size
        /// from the data and offset.
        /// </summary>
        public Trigger(EntityData data, Vector2 offset) { }
        public virtual void OnEnter(Player player) { }
    }

    public class Level : Scene
    {
        public readonly Session Session = new();
        /// <summary>
        /// The original End passed in is empty, unlike the game's Level.End, which does the level's
        /// own end-of-scene work.
        /// </summary>
        public void End() => On.Celeste.Level.Run(level => { }, this);
    }

    public struct AreaKey { public string SID; }

    public class Session
    {
        private readonly HashSet<string> flags = new();
        public AreaKey Area;
        public int Deaths;
        public string Level;
        public bool GetFlag(string flag) => flags.Contains(flag);
        public void SetFlag(string flag) => flags.Add(flag);
    }

    public class EntityData
    {
        public readonly Dictionary<string, string> Values = new();
        public string Attr(string key, string defaultValue) => Values.GetValueOrDefault(key, defaultValue);
        public bool Bool(string key, bool defaultValue) => Values.TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;
    }

    public static class Dialog
    {
        public static readonly Dictionary<string, string> Texts = new();
        public static bool Has(string key) => Texts.ContainsKey(key);
        public static string Clean(string key) => Texts.GetValueOrDefault(key, key);
    }

    public static class GFX { public static readonly Atlas Game = new(); }
}

namespace Celeste.Mod
{
    public enum LogLevel { Warn }

    public static class Logger
    {
        public static void Log(LogLevel level, string tag, string message) => Console.WriteLine($"[{tag}] {level}: {message}");
    }

    public abstract class EverestModule
    {
        public abstract void Load();
        public abstract void Unload();
    }
}

namespace Celeste.Mod.Entities
{
    public class CustomEntityAttribute(string id) : Attribute
    {
        public readonly string ID = id;
    }
}

namespace On.Celeste
{
    public static class Level
    {
        public delegate void orig_End(global::Celeste.Level self);
        public delegate void hook_End(orig_End orig, global::Celeste.Level self);
        public static event hook_End End;

        // Each hook wraps the ones added before it.
        internal static void Run(orig_End orig, global::Celeste.Level self)
        {
            foreach (hook_End hook in End?.GetInvocationList() ?? [])
            {
                orig_End next = orig;
                orig = level => hook(next, level);
            }
            orig(self);
        }
    }
}
