/*
 * Retitles the game window and swaps its icon when the player enters this trigger, with each
 * change optionally gated by a session flag. Title templates have their {key} placeholders filled
 * from the current session or from dialog entries. Icons come from the game atlas and are handed
 * to SDL as an RGBA surface. The last applied title and icon are kept in static fields, which
 * ResetOnLevelEnd, written as a Level.End hook, clears after restoring the default title.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.BlissHelper.Triggers.Bliss
{
    [CustomEntity("BlissHelper/Bliss/ChangeWindowTrigger")]
    public class ChangeWindowTrigger : Trigger
    {
        /// <summary>
        /// Static, so every instance and every level shares these values until ResetOnLevelEnd
        /// clears them.
        /// </summary>
        private static string lastTitle = "Celeste";
        private static MTexture lastIcon = null;

        private readonly string titleTemplate;
        private readonly string iconPath;
        private readonly bool useTitleFlag;
        private readonly string titleFlag;
        private readonly bool useIconFlag;
        private readonly string iconFlag;

        /// <summary>
        /// Captures the text between a single pair of braces with no nesting, so "{}" yields an
        /// empty key.
        /// </summary>
        private static readonly Regex CurlyBraceRegex = new Regex(@"{([^}]*)}", RegexOptions.Compiled);

        public ChangeWindowTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            titleTemplate = data.Attr("windowTitle", "");
            iconPath = data.Attr("iconPath", "");
            useTitleFlag = data.Bool("useTitleFlag", false);
            titleFlag = data.Attr("titleFlag", "");
            useIconFlag = data.Bool("useIconFlag", false);
            iconFlag = data.Attr("iconFlag", "");
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);

            if (!(Scene is Level level))
                return;

            // An empty template leaves the title untouched, and when useTitleFlag is set the flag
            // is checked only at the moment of entry.
            if (!string.IsNullOrEmpty(titleTemplate) && (!useTitleFlag || level.Session.GetFlag(titleFlag)))
                SetTitle(ResolveTitle(titleTemplate, level));

            if (!string.IsNullOrEmpty(iconPath) && (!useIconFlag || level.Session.GetFlag(iconFlag)))
            {
                // For example, an iconPath of "icon" looks up "objects/BlissHelper/icon" in the
                // Game atlas.
                string texturePath = "objects/BlissHelper/" + iconPath;
                if (GFX.Game.Has(texturePath))
                    SetIcon(GFX.Game[texturePath]);
                else
                    Logger.Log(LogLevel.Warn, "BlissHelper", $"ChangeWindowTrigger: icon texture not found at '{texturePath}'");
            }
        }

        /// <summary>
        /// Keys are trimmed and matched case-insensitively against the four built-in names. Any
        /// other key is looked up in dialog with its original casing, and an unknown key stays as
        /// literal text. With 3 deaths, "{ DeathCount } deaths" becomes "3 deaths". The map name is
        /// the SID with '/' turned into '_' and cleaned through Dialog.
        /// </summary>
        private static string ResolveTitle(string template, Level level)
        {
            // Resolve {CELESTE}, {MapName}, {DeathCount}, {RoomName}, or any other dialog key.
            string mapName = Dialog.Clean(level.Session.Area.SID.Replace('/', '_'));
            string deathCount = level.Session.Deaths.ToString();
            string roomName = level.Session.Level;

            return CurlyBraceRegex.Replace(template, match =>
            {
                string key = match.Groups[1].Value.Trim().ToLower();
                return key switch
                {
                    "celeste" => "Celeste",
                    "mapname" => mapName,
                    "deathcount" => deathCount,
                    "roomname" => roomName,
                    _ => Dialog.Has(match.Groups[1].Value.Trim()) ? Dialog.Clean(match.Groups[1].Value.Trim()) : match.Value
                };
            });
        }

        internal static void SetTitle(string title)
        {
            lastTitle = title;
            Engine.Instance.Window.Title = title;
        }

        internal static void SetIcon(MTexture texture)
        {
            // Recorded before the texture check, so it is updated even when the window icon is
            // not.
            lastIcon = texture;
            // SDL_CreateRGBSurfaceFrom lets us specify the exact channel mask: 0xFF,0x00FF00,0xFF0000,0xFF000000 -> RGBA byte order
            Texture2D texture2D = texture.Texture.Texture_Safe;
            if (texture2D is not null)
            {
                Color[] data = new Color[texture2D.Width * texture2D.Height];
                texture2D.GetData(data);
                // Pinned so the garbage collector cannot move the pixel array while SDL reads from
                // its address, and freed in finally even if SDL throws.
                GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    // The pitch is four bytes per pixel per row, so a 32-pixel-wide icon gives
                    // 128.
                    IntPtr surface = SDL2.SDL.SDL_CreateRGBSurfaceFrom(pin.AddrOfPinnedObject(), texture2D.Width, texture2D.Height, 32, texture2D.Width * 4, 0xFF, 0xFF00, 0xFF0000, 0xFF000000);
                    if (surface != IntPtr.Zero)
                    {
                        SDL2.SDL.SDL_SetWindowIcon(Engine.Instance.Window.Handle, surface);
                        // SDL keeps its own copy of the icon, so the surface can be freed at once.
                        SDL2.SDL.SDL_FreeSurface(surface);
                    }
                }
                finally
                {
                    pin.Free();
                }
            }
        }

        internal static void ResetOnLevelEnd(On.Celeste.Level.orig_End orig, Level self)
        {
            // The original End runs first. Only the window title is reset here, and the window
            // icon itself is left as it was.
            orig(self);
            Engine.Instance.Window.Title = "Celeste";
            lastTitle = "Celeste";
            lastIcon = null;
        }
    }
}
