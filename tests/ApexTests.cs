/*
 * Checks the special skill's buff cycle. Pressing it runs the LastChoice state on its own state
 * machine and gives a timed buff with a glow overlay, stat multipliers and an active icon. The
 * cooldown stays at full value until the buff ends and then ticks down. Critical hits cut the
 * remaining cooldown, and refunds earned during the buff are held back and applied when it ends.
 */
using System;
using System.Linq;
using HuntressUnbound;
using RoR2;
using UnityEngine;
using Xunit;

namespace HuntressUnbound.Tests
{
    public class ApexTests : IDisposable
    {
        public void Dispose() => Game.Clear();
        /// <summary>
        /// Single throws unless exactly one state machine has this custom name.
        /// </summary>
        static EntityStateMachine Machine(CharacterBody body, string name) => body.GetComponents<EntityStateMachine>().Single(m => m.customName == name);
        static CharacterBody ApexHuntress()
        {
            var body = Game.Spawn();
            Game.Equip(body.skillLocator.special, "HU_SPECIAL");
            return body;
        }

        [Fact]
        public void Apex_instinct_buffs_for_its_duration_and_its_cooldown_runs_after()
        {
            var body = ApexHuntress();
            var special = body.skillLocator.special;
            Game.Equip(body.skillLocator.secondary, "HU_SECONDARY");
            // The secondary is held in DrawShot while the special fires, so the special runs on
            // the HU_Instinct machine without disturbing the Weapon machine.
            Game.Press(body.skillLocator.secondary, 3);
            Game.Press(special);
            Assert.IsType<LastChoice>(Machine(body, "HU_Instinct").state);
            Assert.IsType<DrawShot>(Machine(body, "Weapon").state);
            Game.Release(body.skillLocator.secondary);
            Game.Release(special);
            var model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            bool Glowing() => model.temporaryOverlays.Any(o => o.originalMaterial.name == "HU_LastChoiceCyanGlow");
            Assert.True(body.HasBuff(Plugin.LastChoiceBuff) && Glowing());
            // Buffed attack speed is 1.5, move speed is 7 × 1.3 and crit multiplier is 2.5; after
            // the buff these return to 1, 7 and 2.
            Assert.Equal((1.5f, 7f * 1.3f, 2.5f), (body.attackSpeed, body.moveSpeed, body.critMultiplier));
            Assert.False(special.IsReady());
            Assert.Same(Plugin.ActiveSpecialIcon, special.skillDef.GetCurrentIcon(special));
            // Five frames before the buff ends, the cooldown is still exactly full, so it does not
            // tick during the buff.
            Host.RunFrames(Game.Frames(Plugin.BuffDuration.Value) - 5);
            Assert.True(body.HasBuff(Plugin.LastChoiceBuff) && Glowing());
            Assert.Equal(Plugin.BuffCooldown.Value, special.cooldownRemaining);
            Host.RunFrames(5);
            Assert.False(body.HasBuff(Plugin.LastChoiceBuff) || Glowing());
            Assert.Equal((1f, 7f, 2f), (body.attackSpeed, body.moveSpeed, body.critMultiplier));
            Assert.Same(Plugin.SpecialIcon, special.skillDef.GetCurrentIcon(special));
            // The cooldown runs its full length only from the buff's end: not ready five frames
            // early, ready right on time.
            Host.RunFrames(Game.Frames(Plugin.BuffCooldown.Value) - 5);
            Assert.False(special.IsReady());
            Host.RunFrames(5);
            Assert.True(special.IsReady());
        }

        [Fact]
        public void A_critical_hit_cuts_the_cooldown_and_refunds_during_the_buff_are_banked()
        {
            var body = ApexHuntress();
            var special = body.skillLocator.special;
            var enemy = Game.Enemy();
            Game.Press(special); Game.Release(special);
            for (int i = 0; i < 3; i++) Game.Hit(body, enemy);
            // Three crits during the buff leave the cooldown unchanged; the refunds are only held.
            Host.RunFrames(5);
            Assert.Equal(Plugin.BuffCooldown.Value, special.cooldownRemaining);
            Host.RunFrames(Game.Frames(Plugin.BuffDuration.Value) - 5);
            Assert.False(body.HasBuff(Plugin.LastChoiceBuff));
            // After the buff the three refunds have come off. The lower bound allows up to .07
            // seconds of normal ticking since the buff ended.
            Assert.InRange(special.cooldownRemaining, Plugin.BuffCooldown.Value - 3 * Plugin.CritRefund.Value - .07f, Plugin.BuffCooldown.Value - 3 * Plugin.CritRefund.Value);
            float before = special.cooldownRemaining;
            Game.Hit(body, enemy);
            // Once the buff is over, a crit refund applies at once, checked to four decimals.
            Assert.Equal(before - Plugin.CritRefund.Value, special.cooldownRemaining, 4);
        }

        [Fact]
        public void No_refund_for_a_normal_hit_an_item_proc_a_harmless_hit_or_a_hit_on_the_own_team_and_no_second_buff()
        {
            var body = ApexHuntress();
            var special = body.skillLocator.special;
            var enemy = Game.Enemy();
            Game.Press(special); Game.Release(special);
            Host.RunFrames(Game.Frames(Plugin.BuffDuration.Value / 2));
            // A second Activate halfway through neither stacks the buff nor extends it; the buff
            // ends one frame after the original duration.
            body.GetComponent<LastChoiceController>().Activate();
            Assert.Equal(1, body.GetBuffCount(Plugin.LastChoiceBuff));
            Host.RunFrames(Game.Frames(Plugin.BuffDuration.Value / 2) + 1);
            Assert.False(body.HasBuff(Plugin.LastChoiceBuff));
            float before = special.cooldownRemaining;
            // In order: a non-critical hit, a hit with no specified source, a zero-damage hit and
            // a hit on a player-team target; none may change the cooldown.
            Game.Hit(body, enemy, crit: false);
            Game.Hit(body, enemy, source: DamageSource.NoneSpecified);
            Game.Hit(body, enemy, dealt: 0f);
            Game.Hit(body, enemy, victimTeam: TeamIndex.Player);
            Assert.Equal(before, special.cooldownRemaining);
        }
    }
}
