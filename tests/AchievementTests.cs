/*
 * Checks the two achievement conditions for Huntress and the skill variants they unlock. The first
 * condition is twenty critical skill hits inside a rolling ten-second window, which unlocks the
 * secondary variant. The second is a boss fight with no fault, which unlocks the special variant.
 * ApexAttempt plays one whole teleporter fight by raising the global charge and boss-defeat events
 * directly, so each failure case is one twist run between using the utility and the group's
 * defeat. CriticalHitWindow and ApexAttempt are also tested on their own. Dispose clears the game
 * after every test so each test starts empty.
 */
using System;
using System.Linq;
using HuntressUnbound;
using RoR2;
using UnityEngine;
using Xunit;

namespace HuntressUnbound.Tests
{
    public class AchievementTests : IDisposable
    {
        public void Dispose() => Game.Clear();
        /// <summary>
        /// Gives the position of the variant whose skill def has this name, or -1 if there is none;
        /// SelectVariant takes this index.
        /// </summary>
        static int VariantIndex(GenericSkill skill, string name) => Array.FindIndex(skill.skillFamily.variants, v => v.skillDef.skillName == name);

        /// <summary>
        /// As Huntress with True Shot on a fresh profile: the teleporter starts charging, a boss joins
        /// its group, True Shot hits the boss, the utility is used, the twist happens and the group
        /// falls. Whether the achievement was granted after the next update.
        /// </summary>
        static bool ApexAttempt(Action<CharacterBody, CharacterBody> twist = null, bool hitBoss = true)
        {
            var user = LocalUser.SignIn();
            var body = Game.Spawn();
            Game.Equip(body.skillLocator.primary, "HU_PRIMARY");
            Host.RunFrames();
            var teleporter = Game.Make("Teleporter").AddComponent<TeleporterInteraction>();
            teleporter.bossGroup = teleporter.gameObject.AddComponent<BossGroup>();
            var squad = teleporter.bossGroup.combatSquad = teleporter.gameObject.AddComponent<CombatSquad>();
            // Charging starts before the boss joins the squad, so the attempt must take in members
            // added after it began.
            TeleporterInteraction.onTeleporterBeginChargingGlobal(teleporter);
            var boss = Game.Enemy();
            boss.master = Game.Make("BossMaster").AddComponent<CharacterMaster>();
            squad.AddMember(boss.master);
            // Assert.Single requires the press to fire exactly one shot; its crit flag and damage
            // source are reused so the hit on the boss counts as that shot's.
            var shot = Assert.Single(Game.Fired(() => Game.Press(body.skillLocator.primary)));
            Game.Release(body.skillLocator.primary);
            if (hitBoss) Game.Hit(body, boss, shot.crit, source: shot.damageTypeOverride.Value.damageSource, victimMaster: boss.master);
            // Every attempt uses the utility, so using it must never fail the attempt.
            Game.Press(body.skillLocator.utility); Game.Release(body.skillLocator.utility);
            twist?.Invoke(body, boss);
            BossGroup.onBossGroupDefeatedServer(teleporter.bossGroup);
            // Nothing may be granted while the defeat event runs; the grant only shows up after
            // the next frames.
            Assert.Empty(user.grantedAchievements);
            Host.RunFrames();
            bool granted = user.grantedAchievements.Contains(HuntressUnlocks.ApexAchievement);
            // The achievement and its unlockable must agree, whether granted or not.
            Assert.Equal(granted, user.HasUnlockable(HuntressUnlocks.ApexUnlock));
            return granted;
        }

        [Fact]
        public void Twenty_critical_skill_hits_within_ten_seconds_grant_jagdrausch_and_earn_salvo()
        {
            var user = LocalUser.SignIn();
            var body = Game.Spawn();
            var secondary = body.skillLocator.secondary;
            // SelectVariant returns false while the variant is still locked on a fresh profile.
            Assert.False(secondary.SelectVariant(VariantIndex(secondary, "HU_SECONDARY")));
            Host.RunFrames();
            var enemy = Game.Enemy();
            // Nineteen plain hits spaced over frames must grant nothing; the twentieth, tagged as
            // a secondary hit, completes the count.
            for (int i = 0; i < 19; i++) { Game.Hit(body, enemy); Host.RunFrames(22); }
            Assert.Empty(user.grantedAchievements);
            Game.Hit(body, enemy, source: DamageSource.Secondary);
            Assert.Equal(HuntressUnlocks.SalveAchievement, Assert.Single(user.grantedAchievements));
            Assert.True(secondary.SelectVariant(VariantIndex(secondary, "HU_SECONDARY")));
        }

        [Fact]
        public void A_flawless_true_shot_boss_fight_grants_keine_zweite_chance_and_earns_apex_instinct()
        {
            Assert.True(ApexAttempt());
            var special = LocalUser.current.currentBody.skillLocator.special;
            Assert.True(special.SelectVariant(VariantIndex(special, "HU_SPECIAL")));
        }

        [Fact]
        public void Critical_hit_window_ages_hits_out_after_ten_seconds_and_counts_twenty()
        {
            // One hit at 0, eighteen at 5 and one at 10 make twenty, so a hit exactly ten seconds
            // old still counts. At 15.1 the hits at 0 and 5 have aged out, which leaves two.
            var window = new CriticalHitWindow();
            Assert.False(window.Add(0f));
            for (int i = 1; i < 19; i++) Assert.False(window.Add(5f));
            Assert.True(window.Add(10f));
            Assert.False(window.Add(15.1f));
        }

        [Fact]
        public void Apex_attempt_succeeds_only_when_active_unfailed_with_a_boss_hit_and_the_same_living_huntress()
        {
            var attempt = new ApexAttempt();
            // Before Start, a boss hit and a failure are both ignored.
            attempt.RecordBossHit(); attempt.Fail();
            Assert.False(attempt.HitBoss || attempt.Failed);
            attempt.Start(); attempt.RecordBossHit();
            // Finish(false) fails even with a boss hit. Finish also ends the attempt, so a later
            // Finish(true) fails too.
            Assert.False(attempt.Finish(false));
            Assert.False(attempt.Active || attempt.Finish(true));
            attempt.Start(); attempt.RecordBossHit(); attempt.Fail();
            Assert.False(attempt.Finish(true));
            // Start clears the earlier boss hit, so finishing without a new one fails.
            attempt.Start();
            Assert.False(attempt.Finish(true));
            attempt.Start(); attempt.RecordBossHit();
            Assert.True(attempt.Finish(true));
        }

        [Fact]
        public void Apex_attempt_fails_on_damage_taken_the_secondary_equipment_damage_no_boss_hit_or_a_dead_or_swapped_body()
        {
            // The twists, in order: the boss hurts Huntress, the secondary is held for 30 frames,
            // equipment damage hits the boss, the boss is never hit, Huntress's health drops to
            // zero, and a new body replaces her.
            Assert.False(ApexAttempt((huntress, boss) => Game.Hit(boss, huntress, victimTeam: TeamIndex.Player)));
            Assert.False(ApexAttempt((huntress, boss) => { Game.Press(huntress.skillLocator.secondary, 30); Game.Release(huntress.skillLocator.secondary); }));
            Assert.False(ApexAttempt((huntress, boss) => Game.Hit(huntress, boss, source: DamageSource.Equipment)));
            Assert.False(ApexAttempt(hitBoss: false));
            Assert.False(ApexAttempt((huntress, boss) => huntress.healthComponent.health = 0f));
            Assert.False(ApexAttempt((huntress, boss) => Game.Spawn()));
        }

        [Fact]
        public void Item_procs_and_damage_over_time_do_not_count_for_jagdrausch()
        {
            var user = LocalUser.SignIn();
            var body = Game.Spawn();
            Host.RunFrames();
            var enemy = Game.Enemy();
            // No frames pass, so all thirty hits share one window. Only ten are plain hits, too
            // few to reach twenty even if just those count.
            for (int i = 0; i < 10; i++)
            {
                Game.Hit(body, enemy);
                Game.Hit(body, enemy, alter: info => info.procChainMask.mask = 1);
                Game.Hit(body, enemy, alter: info => info.dotIndex = DotController.DotIndex.Bleed);
            }
            Assert.Empty(user.grantedAchievements);
        }
    }
}
