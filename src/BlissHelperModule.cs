/*
 * While the module is loaded, ChangeWindowTrigger.ResetOnLevelEnd wraps Level.End: Load adds it as
 * a hook and Unload takes it off.
 */
using Celeste.Mod.BlissHelper.Triggers.Bliss;

namespace Celeste.Mod.BlissHelper
{
    public class BlissHelperModule : EverestModule
    {
        public override void Load() => On.Celeste.Level.End += ChangeWindowTrigger.ResetOnLevelEnd;

        public override void Unload() => On.Celeste.Level.End -= ChangeWindowTrigger.ResetOnLevelEnd;
    }
}
