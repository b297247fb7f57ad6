/*
 * Tests ChangeWindowTrigger through the stub host. The static engine owns the one window that
 * every test reads. xUnit runs the constructor once per test, and it puts the title back to
 * "Before" and seeds a session and dialog texts. Enter builds a trigger from key-value pairs, adds
 * it to the level, and returns what OnEnter printed, so that warnings can be checked.
 */
using System;
using System.IO;
using Celeste;
using Celeste.Mod.BlissHelper;
using Celeste.Mod.BlissHelper.Triggers.Bliss;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using SDL2;
using Xunit;

// One class: the tests never run in parallel on the one window.
public class ChangeWindowTriggerTests
{
    private static readonly Engine engine = new();
    private readonly Level level = new();

    public ChangeWindowTriggerTests()
    {
        engine.Window.Title = "Before";
        level.Session.Area.SID = "Bliss/Map";
        level.Session.Level = "a-01";
        level.Session.Deaths = 3;
        Dialog.Texts["Bliss_Map"] = "Bliss Map";
        Dialog.Texts["Greeting"] = "Hi";
    }

    // Returns what was logged.
    private string Enter(params string[] attributes)
    {
        EntityData data = new();
        // Attributes come in key, value pairs; an odd count makes attributes[i + 1] throw.
        for (int i = 0; i < attributes.Length; i += 2)
            data.Values[attributes[i]] = attributes[i + 1];
        ChangeWindowTrigger trigger = new(data, new Vector2());
        level.Add(trigger);
        StringWriter log = new();
        Console.SetOut(log);
        trigger.OnEnter(new Player());
        return log.ToString();
    }

    [Fact]
    public void TitleResolvesTheTemplate()
    {
        Enter("windowTitle", "{CELESTE}: { mapname } {DeathCount} {RoomName} {Greeting} {Unknown}");
        // Expects tokens to match whatever their case and inner spaces, dialog keys to resolve,
        // and an unknown token to stay as written.
        Assert.Equal("Celeste: Bliss Map 3 a-01 Hi {Unknown}", engine.Window.Title);
    }

    [Fact]
    public void TitleWaitsForItsFlagAndNeedsATemplate()
    {
        Enter("windowTitle", "");
        Enter("windowTitle", "New", "useTitleFlag", "true", "titleFlag", "f");
        Assert.Equal("Before", engine.Window.Title);
        level.Session.SetFlag("f");
        Enter("windowTitle", "New", "useTitleFlag", "true", "titleFlag", "f");
        Assert.Equal("New", engine.Window.Title);
    }

    [Fact]
    public void IconGoesToSdlOrWarns()
    {
        GFX.Game["objects/BlissHelper/icon"] = new MTexture(new Texture2D(1, 1, [new() { R = 255, A = 255 }]));
        SDL.SDL_ClearError();
        Assert.Equal("", Enter("iconPath", "icon"));
        // An empty SDL error after clearing shows that the icon was set without raising an SDL
        // error.
        Assert.Equal("", SDL.SDL_GetError());
        Assert.Contains("'objects/BlissHelper/missing'", Enter("iconPath", "missing"));
        Assert.Equal("", Enter("iconPath", "missing", "useIconFlag", "true", "iconFlag", "f"));
    }

    [Fact]
    public void LevelEndResetsTheTitleWhileTheModuleIsLoaded()
    {
        BlissHelperModule module = new();
        module.Load();
        Enter("windowTitle", "New");
        level.End();
        // "Celeste" is the title the stub engine gave the window when it created it.
        Assert.Equal("Celeste", engine.Window.Title);
        module.Unload();
        Enter("windowTitle", "New");
        level.End();
        Assert.Equal("New", engine.Window.Title);
    }
}
