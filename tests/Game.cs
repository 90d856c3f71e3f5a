// The host's part for the tests: the plugin is loaded once for the whole run, as the example loads
// it and as the game loads it, with a config file that sets ChargeTime past its range.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("HuntressUnbound.Tests.UnloadLast", "HuntressUnbound.Tests")]

namespace HuntressUnbound.Tests
{
    static class Game
    {
        public static readonly string LoadLog;
        public static readonly BaseUnityPlugin Plugin;
        static Game()
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText("BepInEx/config/com.ellador.huntressunbound.cfg", "[Secondary]\nChargeTime = 99\n");
            var console = Console.Out; var log = new StringWriter();
            Console.SetOut(log);
            try { Plugin = Chainloader.LoadPlugin(Assembly.Load("HuntressUnbound")); }
            finally { Console.SetOut(console); }
            LoadLog = log.ToString();
            LocalUser.SignIn();
        }
        static readonly List<GameObject> made = new List<GameObject>();
        /// <summary>A live object that Clear takes away again.</summary>
        public static GameObject Make(string name, Vector3 position = default)
        {
            var go = new GameObject(name); go.transform.position = position; made.Add(go);
            return go;
        }
        /// <summary>A sphere that raycasts hit, on the given layer.</summary>
        public static GameObject Sphere(Vector3 position, float radius, LayerIndex layer)
        {
            var go = Make("Sphere", position); go.layer = layer.intVal;
            go.AddComponent<SphereCollider>().radius = radius;
            return go;
        }
        /// <summary>Destroys what the test made, so the next test starts in an empty world.</summary>
        public static void Clear() { foreach (var go in made) UnityEngine.Object.Destroy(go); made.Clear(); }
        public static GameObject HuntressPrefab => LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/HuntressBody");

        /// <summary>A live Huntress for the local user, at the origin facing +z, who never crits unless told.</summary>
        public static CharacterBody Spawn(float crit = 0f)
        {
            var body = UnityEngine.Object.Instantiate(HuntressPrefab).GetComponent<CharacterBody>();
            body.baseCrit = crit; body.RecalculateStats(); made.Add(body.gameObject);
            LocalUser.current.currentBody = body;
            return body;
        }
        /// <summary>Chooses the variant, its unlockable earned first as a saved game would have it.</summary>
        public static void Equip(GenericSkill skill, string skillName)
        {
            int index = Array.FindIndex(skill.skillFamily.variants, v => v.skillDef.skillName == skillName);
            var unlockable = skill.skillFamily.variants[index].unlockableDef;
            if (unlockable) LocalUser.current.GrantUnlockable(unlockable);
            Assert.True(skill.SelectVariant(index));
        }
        public static void Press(GenericSkill skill, int frames = 1) { skill.keyDown = true; Host.RunFrames(frames); }
        public static void Release(GenericSkill skill, int frames = 1) { skill.keyDown = false; Host.RunFrames(frames); }
        /// <summary>The projectiles fired while the action runs.</summary>
        public static List<FireProjectileInfo> Fired(Action action)
        {
            int before = ProjectileManager.instance.fired.Count;
            action();
            return ProjectileManager.instance.fired.Skip(before).ToList();
        }
        /// <summary>The game's report of a hit, raised as the server raises it.</summary>
        public static void Hit(CharacterBody attacker, CharacterBody victim, bool crit = true, float dealt = 10f, TeamIndex victimTeam = TeamIndex.Monster,
            DamageSource source = DamageSource.Primary, CharacterMaster victimMaster = null, Action<DamageInfo> alter = null)
        {
            var info = new DamageInfo { crit = crit, damage = dealt, damageType = new DamageTypeCombo { damageSource = source } };
            alter?.Invoke(info);
            GlobalEventManager.onServerDamageDealt(new DamageReport { attackerBody = attacker, victimBody = victim, victimMaster = victimMaster,
                attackerTeamIndex = TeamIndex.Player, victimTeamIndex = victimTeam, damageDealt = dealt, damageInfo = info });
        }
        public static CharacterBody Enemy() => Make("Enemy").AddComponent<CharacterBody>();
        public static int Frames(float seconds) => (int)Math.Ceiling(seconds / Host.FrameTime);
    }

    /// <summary>The game unloads the plugin once, at the end: the unload test runs last.</summary>
    public sealed class UnloadLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName == "Unload");
    }
}
