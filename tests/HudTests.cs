/*
 * Checks the HUD hooks. A periodic scan adds exactly one SpecialCooldownDisplay to every skill
 * icon, inactive ones included. That display shows a white icon with no cooldown text or panel
 * while the special's buff runs or the secondary is drawn. Also checks when the Huntress tracker
 * is switched off.
 */
using System;
using System.Linq;
using HuntressUnbound;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HuntressUnbound.Tests
{
    public class HudTests : IDisposable
    {
        public void Dispose() => Game.Clear();

        /// <summary>
        /// Single requires each icon to have exactly one Text child, inactive ones included.
        /// </summary>
        static (Sprite sprite, Color color, bool text, bool panel) Look(SkillIcon icon) =>
            (icon.iconImage.sprite, icon.iconImage.color, icon.GetComponentsInChildren<Text>(true).Single().enabled, icon.cooldownRemapPanel.enabled);

        [Fact]
        public void Skill_icons_hide_the_cooldown_while_apex_is_buffed_or_salvo_is_drawn()
        {
            var body = Game.Spawn();
            Game.Equip(body.skillLocator.secondary, "HU_SECONDARY");
            Game.Equip(body.skillLocator.special, "HU_SPECIAL");
            var hud = Game.Make("HUD").AddComponent<HUD>();
            // One icon is made inactive so the check below proves the scan reaches inactive icons
            // too.
            hud.skillIcons[2].gameObject.SetActive(false);
            hud.targetBodyObject = body.gameObject;
            int scans = Plugin.HudIconScans;
            Host.RunFrames(Game.Frames(2.5f));
            // The scan counter must rise within 2.5 seconds. Assert.Single also shows that
            // repeated scans never add a second display.
            Assert.True(Plugin.HudIconScans > scans);
            Assert.All(hud.skillIcons, icon => Assert.Single(icon.GetComponents<SpecialCooldownDisplay>()));

            Game.Press(body.skillLocator.special); Game.Release(body.skillLocator.special);
            Assert.Equal((Plugin.ActiveSpecialIcon, Color.white, false, false), Look(hud.skillIcons[3]));
            Host.RunFrames(Game.Frames(Plugin.BuffDuration.Value));
            // When the buff ends, the special icon returns to grey and shows its cooldown text and
            // panel again.
            Assert.Equal((Plugin.SpecialIcon, Color.grey, true, true), Look(hud.skillIcons[3]));

            Game.Press(body.skillLocator.secondary, 3);
            Assert.Equal((Plugin.SecondaryIcon, Color.white, false, false), Look(hud.skillIcons[1]));
            Game.Release(body.skillLocator.secondary);
            // After release the secondary stays white for about .3 seconds, then turns grey with
            // its cooldown showing.
            Assert.Equal((Plugin.SecondaryIcon, Color.white, false, false), Look(hud.skillIcons[1]));
            Host.RunFrames(Game.Frames(.3f) + 1);
            Assert.Equal((Plugin.SecondaryIcon, Color.grey, true, true), Look(hud.skillIcons[1]));
        }

        [Fact]
        public void Tracker_is_off_while_both_new_skills_are_equipped_unless_something_else_turned_it_off()
        {
            var body = Game.Spawn();
            var tracker = body.GetComponent<HuntressTracker>();
            Game.Equip(body.skillLocator.primary, "HU_PRIMARY");
            Host.RunFrames();
            // The tracker stays on with only the new primary; with both new skills equipped it
            // turns off, and going back to variant 0 turns it on again.
            Assert.True(tracker.enabled);
            Game.Equip(body.skillLocator.secondary, "HU_SECONDARY");
            Host.RunFrames();
            Assert.False(tracker.enabled);
            Assert.True(body.skillLocator.primary.SelectVariant(0));
            Host.RunFrames();
            Assert.True(tracker.enabled);
            // The tracker was switched off by something else, so breaking the pair must not switch
            // it back on.
            tracker.enabled = false;
            Game.Equip(body.skillLocator.primary, "HU_PRIMARY");
            Host.RunFrames();
            Assert.True(body.skillLocator.secondary.SelectVariant(0));
            Host.RunFrames();
            Assert.False(tracker.enabled);
        }
    }
}
