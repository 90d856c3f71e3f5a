/*
 * Registers two Huntress skill unlocks with their achievement text, then tracks each achievement
 * on the server. One counts critical hits from the player's own skills through a time window. The
 * other follows a single teleporter event, from the start of charging to the boss defeat. Register
 * must run so that the UnlockableDefs exist and the achievement tokens have text. The client
 * achievements turn server tracking on and off as the Huntress body requirement is met or broken,
 * and each server half subscribes to global game events in OnInstall and unsubscribes in
 * OnUninstall.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Achievements;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.UI;

namespace HuntressUnbound
{
    public static class HuntressUnlocks
    {
        public const string SalveAchievement = "EllaDorHuntressJagdrausch";
        public const string ApexAchievement = "EllaDorHuntressKeineZweiteChance";
        public const string SalveReward = "Skills.HuntressUnbound.Salve";
        public const string ApexReward = "Skills.HuntressUnbound.ApexInstinkt";
        public static UnlockableDef SalveUnlock, ApexUnlock;
        /// <summary>
        /// Both unlockables are created and added before the name and description tokens; the ids
        /// passed to Text must match the achievement ids in the RegisterAchievement attributes
        /// below.
        /// </summary>
        public static void Register() { SalveUnlock = Create(SalveReward, "HU_SECONDARY_NAME", Plugin.SecondaryIcon); ApexUnlock = Create(ApexReward, "HU_SPECIAL_NAME", Plugin.SpecialIcon); Text(SalveAchievement, "Huntress: Jagdrausch", "Lande als Huntress innerhalb von 10 Sekunden 20 kritische Treffer mit deinen eigenen Fähigkeiten. Einzelne Pfeilhagel-Pfeile zählen; Item-Procs und Schaden über Zeit zählen nicht."); Text(ApexAchievement, "Huntress: Keine zweite Chance", "Besiege als Huntress die Teleporterboss-Gruppe, ohne vom Aktivieren des Teleporters bis zum Boss-Sieg Schaden zu nehmen. Verwende nur Wahrer Schuss als Schadensfähigkeit und triff damit mindestens einen Teleporterboss. Blinken und passive Items sind erlaubt; andere Schadensfähigkeiten und offensiver Ausrüstungsschaden machen den Versuch ungültig."); }
        /// <summary>
        /// cachedName is set to the reward string that RegisterAchievement names, so this text is
        /// what links each achievement to its unlockable.
        /// </summary>
        private static UnlockableDef Create(string id, string token, Sprite icon) { var d = ScriptableObject.CreateInstance<UnlockableDef>(); d.cachedName = id; d.nameToken = token; d.achievementIcon = icon; ContentAddition.AddUnlockableDef(d); return d; }
        /// <summary>
        /// For example, "EllaDorHuntressJagdrausch" yields
        /// "ACHIEVEMENT_ELLADORHUNTRESSJAGDRAUSCH_NAME".
        /// </summary>
        private static void Text(string id, string title, string description) { var prefix = "ACHIEVEMENT_" + id.ToUpperInvariant(); HuntressLocale.Add(prefix + "_NAME", title); HuntressLocale.Add(prefix + "_DESCRIPTION", description); }
        /// <summary>
        /// Accepts only hits that came straight from a skill slot. Rejected hits, hits with any
        /// proc chain bit set, the delayed second half of damage and damage over time are refused
        /// before the source is checked. Equipment or unsourced damage returns false.
        /// </summary>
        public static bool DirectSkill(DamageInfo info) { if (info == null || info.rejected || info.procChainMask.mask != 0 || info.delayedDamageSecondHalf || info.dotIndex != DotController.DotIndex.None) return false; var source = info.damageType.damageSource; return source == DamageSource.Primary || source == DamageSource.Secondary || source == DamageSource.Utility || source == DamageSource.Special; }
        /// <summary>
        /// The body index is looked up by name on each call; a null or destroyed body gives false.
        /// </summary>
        public static bool Huntress(CharacterBody body) => body && body.bodyIndex == BodyCatalog.FindBodyIndex("HuntressBody");
        /// <summary>
        /// Each link of the chain is null-checked, then the primary skill's name must be
        /// HU_PRIMARY; any other primary fails.
        /// </summary>
        public static bool TrueShot(CharacterBody body) => body && body.skillLocator && body.skillLocator.primary && body.skillLocator.primary.skillDef && body.skillLocator.primary.skillDef.skillName == "HU_PRIMARY";
    }

    public abstract class HuntressSkillAchievement : BaseAchievement
    {
        protected override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("HuntressBody");
        /// <summary>
        /// Server tracking is turned on after the base handler runs and turned off before it, so
        /// the server half is installed only while the requirement holds.
        /// </summary>
        protected override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
        protected override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }
    }

    /// <summary>
    /// The last argument ties this achievement to its server-side class; the reward string matches
    /// the cachedName given in Create.
    /// </summary>
    [RegisterAchievement(HuntressUnlocks.SalveAchievement, HuntressUnlocks.SalveReward, null, 0u, typeof(SalveServerAchievement))]
    public sealed class SalveAchievement : HuntressSkillAchievement { }
    [RegisterAchievement(HuntressUnlocks.ApexAchievement, HuntressUnlocks.ApexReward, null, 0u, typeof(ApexServerAchievement))]
    public sealed class ApexAchievement : HuntressSkillAchievement { }

    public sealed class SalveServerAchievement : BaseServerAchievement
    {
        /// <summary>
        /// previousBody lets Damage notice a body change, and granted stops all counting once the
        /// achievement has been granted.
        /// </summary>
        private CharacterBody previousBody; private bool granted; private readonly CriticalHitWindow window = new CriticalHitWindow();
        public override void OnInstall() { base.OnInstall(); GlobalEventManager.onServerDamageDealt += Damage; Run.onRunStartGlobal += Reset; }
        public override void OnUninstall() { GlobalEventManager.onServerDamageDealt -= Damage; Run.onRunStartGlobal -= Reset; window.Clear(); previousBody = null; base.OnUninstall(); }
        private void Reset(Run run) { window.Clear(); previousBody = null; }
        private void Damage(DamageReport report) {
            // A new current body, for example after a respawn, clears the window, so crits from
            // the old body never carry over.
            if (granted) return; var body = GetCurrentBody(); if (body != previousBody) { window.Clear(); previousBody = body; }
            if (!HuntressUnlocks.Huntress(body) || !IsCurrentBody(report.attackerBody) || !report.victimBody || report.damageDealt <= 0 || !report.damageInfo.crit || report.attackerTeamIndex == report.victimTeamIndex || !HuntressUnlocks.DirectSkill(report.damageInfo)) return;
            // The hit's Time.fixedTime goes to the window, and a true result grants the
            // achievement; granted keeps it to at most one grant per instance.
            if (window.Add(Time.fixedTime)) { granted = true; Grant(); }
        }
    }

    public sealed class ApexServerAchievement : BaseServerAchievement
    {
        /// <summary>
        /// bosses keeps every squad member seen since charging began, so a hit still counts as a
        /// boss hit if that member is no longer listed in the squad.
        /// </summary>
        private readonly ApexAttempt attempt = new ApexAttempt(); private readonly HashSet<CharacterMaster> bosses = new HashSet<CharacterMaster>();
        private CharacterBody participant; private BossGroup group; private CombatSquad squad; private bool pending, granted; private float finishedAt;
        public override void OnInstall() { base.OnInstall(); TeleporterInteraction.onTeleporterBeginChargingGlobal += Begin; BossGroup.onBossGroupDefeatedServer += Defeated; GlobalEventManager.onServerDamageDealt += Damage; RoR2Application.onUpdate += Update; Run.onRunStartGlobal += Reset; }
        public override void OnUninstall() { TeleporterInteraction.onTeleporterBeginChargingGlobal -= Begin; BossGroup.onBossGroupDefeatedServer -= Defeated; GlobalEventManager.onServerDamageDealt -= Damage; RoR2Application.onUpdate -= Update; Run.onRunStartGlobal -= Reset; Clear(); base.OnUninstall(); }
        private void Reset(Run run) => Clear();
        /// <summary>
        /// Handlers are unsubscribed before their references are dropped, so an old body or squad
        /// can no longer call Skill or Member.
        /// </summary>
        private void Clear() { if (participant) participant.onSkillActivatedServer -= Skill; if (squad) squad.onMemberAddedServer -= Member; participant = null; squad = null; group = null; bosses.Clear(); pending = false; attempt.Cancel(); }
        private void Member(CharacterMaster master) { if (master) bosses.Add(master); }
        private void Begin(TeleporterInteraction teleporter) {
            // Each charge start resets any earlier attempt. It begins only for a living Huntress
            // with the HU_PRIMARY primary on a teleporter that has a boss group.
            if (granted) return; Clear(); var body = GetCurrentBody(); if (!HuntressUnlocks.Huntress(body) || !HuntressUnlocks.TrueShot(body) || !body.healthComponent || !body.healthComponent.alive || !teleporter || !teleporter.bossGroup) return;
            participant = body; group = teleporter.bossGroup; squad = group.combatSquad; if (!squad) { Clear(); return; }
            // Members already in the squad are added first, and later arrivals come through the
            // subscription.
            foreach (var boss in squad.readOnlyMembersList) Member(boss); squad.onMemberAddedServer += Member;
            participant.onSkillActivatedServer += Skill; attempt.Start();
        }
        /// <summary>
        /// Utility activations, such as blinking, are allowed. Any other slot, or a primary whose
        /// skill is no longer HU_PRIMARY, fails the attempt. Nothing is checked while a result is
        /// pending.
        /// </summary>
        private void Skill(GenericSkill skill) { if (!attempt.Active || pending || !participant || !skill) return; var locator = participant.skillLocator; if (skill == locator.utility) return; if (skill != locator.primary || !HuntressUnlocks.TrueShot(participant)) attempt.Fail(); }
        private void Damage(DamageReport report) {
            // After the defeat, damage in the same fixed time step is still judged; later damage
            // is ignored until Update settles the attempt.
            if (!attempt.Active || pending && Time.fixedTime > finishedAt || report.damageInfo == null || report.damageInfo.rejected || report.damageDealt <= 0) return;
            // Any damage taken by the participant fails the attempt; the checks that follow only
            // look at hits the participant lands on another team.
            if (report.victimBody == participant) attempt.Fail(); if (report.attackerBody != participant || !report.victimBody || report.attackerTeamIndex == report.victimTeamIndex) return;
            if (report.damageInfo.damageType.damageSource == DamageSource.Equipment) attempt.Fail(); if (report.victimMaster && (bosses.Contains(report.victimMaster) || squad && squad.ContainsMember(report.victimMaster)))
                if (report.damageInfo.damageType.damageSource == DamageSource.Primary && HuntressUnlocks.DirectSkill(report.damageInfo) && HuntressUnlocks.TrueShot(participant)) attempt.RecordBossHit();
        }
        /// <summary>
        /// A defeat only marks the attempt as pending; Update settles it on the next frame, after
        /// damage in the same step has been seen.
        /// </summary>
        private void Defeated(BossGroup defeated) { if (attempt.Active && defeated == group) { pending = true; finishedAt = Time.fixedTime; } }
        /// <summary>
        /// completed needs the participant to still be the current body, Huntress, using HU_PRIMARY
        /// and alive. Clear runs before Grant, so nothing stays subscribed after the result.
        /// </summary>
        private void Update() { if (!pending) return; pending = false; var completed = participant && GetCurrentBody() == participant && HuntressUnlocks.Huntress(participant) && HuntressUnlocks.TrueShot(participant) && participant.healthComponent && participant.healthComponent.alive; var success = attempt.Finish(completed); Clear(); if (success) { granted = true; Grant(); } }
    }
}
