// Stand-in for R2API, the game's modding library. It is not R2API: it keeps what a plugin adds
// (content, texts, message types) where the stand-in game reads it, and delivers messages on the
// host, which is server and local client at once.
using System;
using System.Collections.Generic;
using R2API.ContentManagement;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class ContentAddition
    {
        public static bool AddEntityState<T>(out bool wasAdded) { wasAdded = !R2APIContentManager.entityStateTypes.Contains(typeof(T)); if (wasAdded) R2APIContentManager.entityStateTypes.Add(typeof(T)); return wasAdded; }
        public static bool AddSkillDef(SkillDef skillDef) => Add(R2APIContentManager.skillDefs, skillDef);
        public static bool AddBuffDef(BuffDef buffDef) => Add(R2APIContentManager.buffDefs, buffDef);
        public static bool AddProjectile(GameObject projectile) => Add(R2APIContentManager.projectilePrefabs, projectile);
        public static bool AddUnlockableDef(UnlockableDef unlockableDef) => Add(R2APIContentManager.unlockableDefs, unlockableDef);
        static bool Add<T>(List<T> list, T item) { if (list.Contains(item)) return false; list.Add(item); return true; }
    }

    /// <summary>Texts per language; a text added without a language serves every language.</summary>
    public static class LanguageAPI
    {
        internal static readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
        internal static readonly Dictionary<string, string> fallback = new Dictionary<string, string>();
        public static void Add(string key, string value) => fallback[key] = value;
        public static void Add(string key, string value, string language)
        {
            if (!languages.TryGetValue(language, out var texts)) texts = languages[language] = new Dictionary<string, string>();
            texts[key] = value;
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A separate prefab copy under the new name; the original stays as it was.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored and the copy is never registered for networking, unlike
            // R2API, which registers the clone as a network prefab when registerNetwork is true.
            var copy = (GameObject)GameObject.Clone(g, false)[g];
            copy.name = nameToSet;
            return copy;
        }
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        public class StatHookEventArgs { public float attackSpeedMultAdd, moveSpeedMultAdd, critDamageMultAdd; }
        /// <summary>Called by the game's stat calculation: what every handler adds for the body.</summary>
        internal static StatHookEventArgs Collect(CharacterBody body) { var args = new StatHookEventArgs(); GetStatCoefficients?.Invoke(body, args); return args; }
    }
}

namespace R2API.ContentManagement
{
    public static class R2APIContentManager
    {
        public static readonly List<Type> entityStateTypes = new List<Type>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
    }
}

namespace R2API.Networking
{
    [Flags] public enum NetworkDestination : byte { Clients = 1, Server = 2 }
    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> messageTypes = new HashSet<Type>();
        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => messageTypes.Add(typeof(TMessage));
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject { void Serialize(NetworkWriter writer); void Deserialize(NetworkReader reader); }
    public interface INetMessage : ISerializableObject { void OnReceived(); }

    public static class NetMessageExtensions
    {
        /// <summary>Writes the message; the host, being server and local client, reads a fresh copy and receives it once.</summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            if (!NetworkingAPI.messageTypes.Contains(message.GetType())) throw new InvalidOperationException("Message type not registered: " + message.GetType());
            // The destination is ignored and the message is always received exactly once, here,
            // unlike R2API, which sends it to the server, the clients or both as the destination
            // flags ask.
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(message.GetType());
            received.Deserialize(new NetworkReader(writer.ToArray()));
            received.OnReceived();
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion) { CompatibilityLevel = compatibility; VersionStrictness = versionStrictness; }
    }
}
