// Plays the host: the engine, the loader and the map loader. An argument key=value is an entity
// attribute; any other is a session flag.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

// Loads the mod named by everest.yaml and calls its module's Load, so its Level.End hook is in
// place before the level ends. It then registers an icon texture and a dialog name, builds a
// session from the arguments, enters the mod's ChangeWindowTrigger, and prints the window title
// before and after ending the level.
Engine engine = new();
// Takes the first line that starts with "DLL:" and drops those four characters, so "DLL:
// bin/Bliss.dll" gives "bin/Bliss.dll"; with no such line, First throws.
string dll = File.ReadLines("everest.yaml").Select(line => line.Trim()).First(line => line.StartsWith("DLL:"))[4..].Trim();
Assembly mod = Assembly.LoadFrom(dll);
EverestModule module = (EverestModule)Activator.CreateInstance(mod.GetTypes().First(type => type.IsSubclassOf(typeof(EverestModule))));
module.Load();

Color[] pixels = [new() { R = 255, A = 255 }, new() { G = 255, A = 255 }, new() { B = 255, A = 255 }, new() { A = 255 }];
GFX.Game["objects/BlissHelper/icon"] = new MTexture(new Texture2D(2, 2, pixels));
Dialog.Texts["BlissHelper_Example"] = "Example Map";

Level level = new();
level.Session.Area.SID = "BlissHelper/Example";
level.Session.Level = "a-00";
level.Session.Deaths = 7;
EntityData data = new();
// Split('=', 2) keeps any later '=' in the value, so "a=b=c" sets a to "b=c"; a repeated key keeps
// its last value.
foreach (string[] arg in args.Select(arg => arg.Split('=', 2)))
{
    if (arg.Length == 2)
        data.Values[arg[0]] = arg[1];
    else
        level.Session.SetFlag(arg[0]);
}

Type triggerType = mod.GetTypes().First(type => type.GetCustomAttribute<CustomEntityAttribute>()?.ID == "BlissHelper/Bliss/ChangeWindowTrigger");
Trigger trigger = (Trigger)Activator.CreateInstance(triggerType, data, new Vector2());
level.Add(trigger);
trigger.OnEnter(new Player());
Console.WriteLine(engine.Window.Title);
level.End();
Console.WriteLine(engine.Window.Title);
