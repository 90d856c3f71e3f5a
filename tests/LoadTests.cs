/*
 * Checks what the plugin leaves behind once it has loaded: the bound config, the counts of
 * registered content, the Huntress prefab's skill variants, unlocks and networked state machines,
 * and how the plugin's two arrow prefabs differ from the stock arrow. The remaining tests check
 * the special's description in German and English and the rules HuntressLocale.English follows.
 * Every test reads state that is already loaded and spawns nothing.
 */
using System.Linq;
using System.Reflection;
using HuntressUnbound;
using R2API.ContentManagement;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace HuntressUnbound.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Single throws when no variant or more than one variant has this skill name, so a
        /// duplicate registration also fails the test.
        /// </summary>
        static SkillFamily.Variant Variant(GenericSkill skill, string name) => skill.skillFamily.variants.Single(v => v.skillDef.skillName == name);

        [Fact]
        public void Loading_binds_config_registers_content_and_changes_the_prefabs()
        {
            // The load log must contain this exact line, including its level and source prefix.
            Assert.Contains("[Info :Huntress Reborn] Huntress Unbound registered", Game.LoadLog);
            Assert.Equal(10f, Plugin.ChargeTime.Value);
            var prefab = Game.HuntressPrefab;
            // stateMachines is a private field of NetworkStateMachine and can only be read through
            // reflection, so this line depends on that field name.
            var machines = (EntityStateMachine[])typeof(NetworkStateMachine).GetField("stateMachines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prefab.GetComponent<NetworkStateMachine>());
            var skills = prefab.GetComponent<SkillLocator>();
            // The special must activate on a machine named "HU_Instinct", and that machine must be
            // one of the prefab's networked machines.
            Assert.Contains(machines, m => m.customName == Variant(skills.special, "HU_SPECIAL").skillDef.activationStateMachineName && m.customName == "HU_Instinct");
            // The primary has no unlockable, so it is available from the start, while the
            // secondary and special are gated by the plugin's two unlockables.
            Assert.Null(Variant(skills.primary, "HU_PRIMARY").unlockableDef);
            Assert.Same(HuntressUnlocks.SalveUnlock, Variant(skills.secondary, "HU_SECONDARY").unlockableDef);
            Assert.Same(HuntressUnlocks.ApexUnlock, Variant(skills.special, "HU_SPECIAL").unlockableDef);
            // Expected counts are 4 entity state types, 3 skill defs, 2 projectile prefabs (Arrow
            // and Volley), 1 buff def and 2 unlockables (Salve and Apex).
            Assert.Equal(new[] { 4, 3, 2, 1, 2 }, new[] { R2APIContentManager.entityStateTypes.Count, R2APIContentManager.skillDefs.Count,
                R2APIContentManager.projectilePrefabs.Count, R2APIContentManager.buffDefs.Count, R2APIContentManager.unlockableDefs.Count });
            var guidance = new[] { typeof(ProjectileSteerTowardTarget), typeof(ProjectileSphereTargetFinder), typeof(ProjectileTargetComponent), typeof(ProjectileStickOnImpact), typeof(ProjectileOverlapAttack) };
            int Guides(GameObject arrow) => guidance.Count(t => arrow.GetComponent(t));
            // The stock arrow carries all five homing and sticking components, while both plugin
            // arrows carry none of them.
            Assert.Equal(new[] { 0, 0, 5 }, new[] { Guides(Plugin.Arrow), Guides(Plugin.Volley), Guides(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/Arrow")) });
            Assert.Equal(.7f, Plugin.Volley.GetComponent<ProjectileController>().procCoefficient);
        }

        [Fact]
        public void Special_description_is_German_under_de_and_the_configured_numbers_in_the_English_template()
        {
            Assert.StartsWith("Erhalte für 8 Sekunden <style=cIsDamage>+50% Angriffstempo</style>", Language.GetString("HU_SPECIAL_DESC", "de"));
            // Exact equality, so any change to a config default or to the template wording breaks
            // this test.
            Assert.Equal("For 8 seconds gain <style=cIsDamage>+50% attack speed</style>, <style=cIsUtility>+30% movement speed</style> and <style=cIsDamage>+50 percentage points crit damage</style> (by default 200% → 250%). Every critical hit reduces the cooldown by <style=cIsUtility>0.5 seconds</style>, even outside the buff. Crits during the buff count towards the following cooldown.\n\nBase cooldown: 35 seconds after the buff ends.",
                Language.GetString("HU_SPECIAL_DESC", "en"));
        }

        [Fact]
        public void English_rules()
        {
            // The German special name is mapped to its English name even when the token is a
            // description token.
            Assert.Equal("True Shot", HuntressLocale.English("HU_SPECIAL_DESC", "Wahrer Schuss"));
            // German text that has no known English form is returned unchanged.
            Assert.Equal("Für 8 Sekunden", HuntressLocale.English("HU_SPECIAL_DESC", "Für 8 Sekunden"));
            Assert.Null(HuntressLocale.English("HU_SPECIAL_DESC", null));
            Assert.Null(HuntressLocale.English(null, null));
            // Tokens with the ZERO_ prefix are translated as well, and their numbers are kept.
            Assert.StartsWith("Hold Utility: shoot a hook up to <style=cIsUtility>40 meters</style>", HuntressLocale.English("ZERO_HOOK_DESC", "Halte M2: Haken bis 40 Meter"));
            // The German decimal comma "2,5" becomes "2.5".
            Assert.Contains("fall at most 2.5 m/s", HuntressLocale.English("ZERO_GLIDE_DESC", "Gleite, falle höchstens 2,5 m/s"));
        }
    }
}
