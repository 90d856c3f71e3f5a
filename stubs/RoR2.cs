// Stand-in for the game (namespaces RoR2, RoR2.* and EntityStates). It is not the game: a plain
// host with a Huntress body and an Arrow prefab, skills, entity states, buffs, a HUD, a local user
// with unlockables and achievements, only as far as the plugin calls them. The host's own controls
// are GenericSkill.keyDown and SelectVariant, LocalUser.SignIn, GrantUnlockable and currentBody,
// HUD.targetBodyObject, CombatSquad.AddMember and the public static event fields.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using EntityStates;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.Achievements;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    [Flags] public enum DamageType : uint { Generic = 0, Stun1s = 1 }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special, Equipment }
    public struct DamageTypeCombo { public DamageType damageType; public DamageSource damageSource; }
    public struct ProcChainMask { public uint mask; }

    public static class BodyCatalog
    {
        static readonly List<string> names = new List<string> { "HuntressBody" };
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)names.IndexOf(bodyName);
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit, rejected, delayedDamageSecondHalf;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public DamageTypeCombo damageType;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody attackerBody, victimBody;
        public CharacterMaster victimMaster;
        public TeamIndex attackerTeamIndex, victimTeamIndex;
        public float damageDealt;
    }

    public sealed class DotController : MonoBehaviour { public enum DotIndex { None = -1, Bleed, Burn } }
    public static class GlobalEventManager { public static Action<DamageReport> onServerDamageDealt; }

    public sealed class BuffDef : ScriptableObject { public Color buffColor; public bool canStack, isDebuff; public Sprite iconSprite; }
    public sealed class UnlockableDef : ScriptableObject { public string cachedName, nameToken; public Sprite achievementIcon; }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public float baseDamage = 12f, baseAttackSpeed = 1f, baseMoveSpeed = 7f, baseCrit = 1f;
        public float damage, attackSpeed, moveSpeed, crit, critMultiplier, aimTimer;
        public bool isSprinting;
        /// <summary>Where the body aims; the host sets it.</summary>
        public Ray aimRay;
        public CharacterMaster master;
        readonly List<(BuffDef buff, float remaining)> timedBuffs = new List<(BuffDef, float)>();
        public event Action<GenericSkill> onSkillActivatedServer;
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        void Awake() { aimRay = new Ray(transform.position + Vector3.up * 1.5f, transform.forward); RecalculateStats(); }
        void FixedUpdate()
        {
            aimTimer = Mathf.Max(0f, aimTimer - Time.fixedDeltaTime);
            for (int i = 0; i < timedBuffs.Count; i++) timedBuffs[i] = (timedBuffs[i].buff, timedBuffs[i].remaining - Time.fixedDeltaTime);
            if (timedBuffs.RemoveAll(b => b.remaining <= 0f) > 0) RecalculateStats();
        }
        /// <summary>A buff that cannot stack is refreshed to the longer of the two timers.</summary>
        public void AddTimedBuff(BuffDef buff, float duration)
        {
            int i = timedBuffs.FindIndex(b => b.buff == buff);
            if (i >= 0 && !buff.canStack) timedBuffs[i] = (buff, Mathf.Max(duration, timedBuffs[i].remaining));
            else timedBuffs.Add((buff, duration));
            // Stats are recalculated within this call, unlike the game, which only marks them
            // dirty and recalculates them in the body's next FixedUpdate.
            RecalculateStats();
        }
        public int GetBuffCount(BuffDef buff) => timedBuffs.Count(b => b.buff == buff);
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;
        public void RecalculateStats()
        {
            var args = RecalculateStatsAPI.Collect(this);
            // Only the base values and the hook's additions count, with no level or item scaling
            // and no sprint bonus from isSprinting, unlike the game, whose RecalculateStats
            // includes all of these.
            damage = baseDamage; crit = baseCrit;
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd);
            critMultiplier = 2f + args.critDamageMultAdd;
        }
        internal void OnSkillActivated(GenericSkill skill) => onSkillActivatedServer?.Invoke(skill);
    }

    public sealed class CharacterMaster : MonoBehaviour { }
    public sealed class HealthComponent : MonoBehaviour { public float health = 100f; public bool alive => health > 0f; }
    public sealed class HuntressTracker : MonoBehaviour { }
    public sealed class ModelLocator : MonoBehaviour { public Transform modelTransform; }
    public sealed class HurtBox : MonoBehaviour { public HealthComponent healthComponent; }

    public sealed class CharacterMotor : MonoBehaviour
    {
        public sealed class WalkSpeedPenaltyModifier { public float penalty; }
        public readonly List<WalkSpeedPenaltyModifier> walkSpeedPenalties = new List<WalkSpeedPenaltyModifier>();
        public WalkSpeedPenaltyModifier AddWalkSpeedPenalty(float penalty) { var m = new WalkSpeedPenaltyModifier { penalty = penalty }; walkSpeedPenalties.Add(m); return m; }
        public void RemoveWalkSpeedPenalty(WalkSpeedPenaltyModifier modifier) => walkSpeedPenalties.Remove(modifier);
        /// <summary>The walk speed is multiplied by every penalty held.</summary>
        public float walkSpeedPenaltyCoefficient => walkSpeedPenalties.Aggregate(1f, (c, m) => c * m.penalty);
    }

    /// <summary>Finds a child of the model by name anywhere below it.</summary>
    public sealed class ChildLocator : MonoBehaviour
    {
        /// <summary>
        /// Any descendant with that name is found, searching depth first, unlike the game, whose
        /// ChildLocator looks the name up only among the name and transform pairs set on the
        /// component.
        /// </summary>
        public Transform FindChild(string childName) => Find(transform, childName);
        static Transform Find(Transform t, string childName)
        {
            foreach (var c in t.children) { if (c.gameObject.name == childName) return c; var deeper = Find(c, childName); if (deeper) return deeper; }
            return null;
        }
    }

    /// <summary>Keeps the overlays on the model and takes each off once its duration has run out.</summary>
    public sealed class CharacterModel : MonoBehaviour
    {
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        void Update()
        {
            foreach (var overlay in temporaryOverlays.ToArray())
                if ((overlay.stopwatch += Time.deltaTime) >= overlay.duration) overlay.Destroy();
        }
    }

    public sealed class TemporaryOverlayInstance
    {
        public Material originalMaterial;
        public float duration = 1f, stopwatch;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        /// <summary>An animated overlay's alpha is its curve read at the fraction of its duration used.</summary>
        public float alpha => animateShaderAlpha ? alphaCurve.Evaluate(stopwatch / duration) : 1f;
        CharacterModel model;
        public void AddToCharacterModel(CharacterModel characterModel) { model = characterModel; model.temporaryOverlays.Add(this); }
        public void Destroy() { if (model) model.temporaryOverlays.Remove(this); model = null; }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject owner) => new TemporaryOverlayInstance();
    }

    public static class Util
    {
        /// <summary>
        /// Nothing is played: the call is only recorded and returns the record's count, unlike the
        /// game, which posts the sound event to its audio engine and returns that playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) { Audio.SoundLog.played.Add((soundString, gameObject)); return (uint)Audio.SoundLog.played.Count; }
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkServer.FindLocalObject(networkInstanceId);
        /// <summary>The host is the server and so has authority over every live object.</summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject && NetworkServer.active;
    }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex { intVal = 8 }, entityPrecise = new LayerIndex { intVal = 9 };
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };
    }

    public sealed class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();
        public GameObject target;
        public Camera sceneCam;
        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        /// <summary>A rig that follows the target moves the ray's origin back to its camera; the extra distance is how far back.</summary>
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            var rig = instancesList.FirstOrDefault(r => r.target == target && r.sceneCam);
            if (!rig) return originalAimRay;
            var camera = rig.sceneCam.transform.position;
            extraRaycastDistance = Mathf.Max(0f, Vector3.Dot(originalAimRay.origin - camera, originalAimRay.direction));
            return new Ray(originalAimRay.origin - originalAimRay.direction * extraRaycastDistance, originalAimRay.direction);
        }
    }

    public static class ViewablesCatalog
    {
        public sealed class Node { public readonly string name; public readonly bool isFolder; public Node(string name, bool isFolder) { this.name = name; this.isFolder = isFolder; } }
    }

    public static class Language
    {
        /// <summary>The language's own text, else the text for every language, else the token.</summary>
        public static string GetString(string token, string language) =>
            LanguageAPI.languages.TryGetValue(language, out var texts) && texts.TryGetValue(token, out var s) ? s : LanguageAPI.fallback.TryGetValue(token, out s) ? s : token;
    }

    public sealed class SkillLocator : MonoBehaviour { public GenericSkill primary, secondary, utility, special; }

    public sealed class GenericSkill : MonoBehaviour
    {
        public SkillFamily skillFamily;
        public SkillDef skillDef { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        /// <summary>The skill's key, held down or not; the host sets it.</summary>
        public bool keyDown;
        bool wasKeyDown;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public float cooldownRemaining => stock >= maxStock ? 0f : GetFinalRechargeInterval() - rechargeStopwatch;
        void Awake() { if (skillFamily) SetSkill(skillFamily.variants[skillFamily.defaultVariantIndex].skillDef); }
        /// <summary>The loadout choice: refused while the variant's unlockable is not earned by the local user.</summary>
        public bool SelectVariant(int index)
        {
            var variant = skillFamily.variants[index];
            if (variant.unlockableDef && !(LocalUser.current != null && LocalUser.current.HasUnlockable(variant.unlockableDef))) return false;
            SetSkill(variant.skillDef);
            return true;
        }
        void SetSkill(SkillDef def)
        {
            skillDef = def;
            stateMachine = GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == def.activationStateMachineName);
            rechargeStopwatch = 0f;
            if (def.fullRestockOnAssign) stock = maxStock;
        }
        void FixedUpdate()
        {
            if (!skillDef) return;
            skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
            bool fresh = keyDown && !wasKeyDown;
            wasKeyDown = keyDown;
            if (keyDown && (fresh || !skillDef.mustKeyPress)) ExecuteIfReady();
        }
        public bool IsReady() => skillDef.IsReady(this);
        public bool ExecuteIfReady()
        {
            if (!IsReady() || !stateMachine || stateMachine.state.GetMinimumInterruptPriority() > skillDef.interruptPriority) return false;
            stock -= skillDef.stockToConsume;
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            var state = (EntityState)Activator.CreateInstance(skillDef.activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            stateMachine.SetNextState(state);
            if (NetworkServer.active) characterBody.OnSkillActivated(this);
            return true;
        }
        /// <summary>
        /// Gives only the base interval, unlike the game, which also applies the skill's cooldown
        /// scale and flat cooldown reduction.
        /// </summary>
        public float GetFinalRechargeInterval() => skillDef.baseRechargeInterval;
        /// <summary>Runs the stopwatch while stock is missing; reaching the interval adds rechargeStock.</summary>
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            float interval = GetFinalRechargeInterval();
            if (rechargeStopwatch < interval) return;
            stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
            rechargeStopwatch = stock < maxStock ? rechargeStopwatch - interval : 0f;
        }
    }

    public sealed class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        void Awake() => SetNextState((EntityState)Activator.CreateInstance(initialStateType.stateType));
        void FixedUpdate() => state?.FixedUpdate();
        void Update() => state?.Update();
        /// <summary>Ends the current state with OnExit and enters the next one at once.</summary>
        public void SetNextState(EntityState next)
        {
            // The old state exits and the new one enters within this call, unlike the game, which
            // holds the next state and switches to it in the machine's next FixedUpdate.
            state?.OnExit();
            next.outer = this; state = next;
            next.OnEnter();
        }
        public void SetNextStateToMain() => SetNextState((EntityState)Activator.CreateInstance(mainStateType.stateType));
    }

    public sealed class NetworkStateMachine : MonoBehaviour
    {
        private EntityStateMachine[] stateMachines = new EntityStateMachine[0];
        internal void Set(params EntityStateMachine[] machines) => stateMachines = machines;
    }

    public sealed class Run : MonoBehaviour { public static Action<Run> onRunStartGlobal; }
    public sealed class TeleporterInteraction : MonoBehaviour { public BossGroup bossGroup; public static Action<TeleporterInteraction> onTeleporterBeginChargingGlobal; }
    public sealed class BossGroup : MonoBehaviour { public CombatSquad combatSquad; public static Action<BossGroup> onBossGroupDefeatedServer; }

    public sealed class CombatSquad : MonoBehaviour
    {
        readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public ReadOnlyCollection<CharacterMaster> readOnlyMembersList => members.AsReadOnly();
        public event Action<CharacterMaster> onMemberAddedServer;
        public bool ContainsMember(CharacterMaster master) => members.Contains(master);
        public void AddMember(CharacterMaster master) { members.Add(master); onMemberAddedServer?.Invoke(master); }
    }

    /// <summary>Raises onUpdate every frame, then checks the local user's body against each achievement.</summary>
    public sealed class RoR2Application : MonoBehaviour
    {
        public static Action onUpdate;
        internal static RoR2Application instance;
        void Update() { onUpdate?.Invoke(); LocalUser.current?.CheckBody(); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier; this.lunarCoinReward = lunarCoinReward; this.serverTrackerType = serverTrackerType;
        }
    }

    /// <summary>The player at this machine: earned unlockables, granted achievements and the current body.</summary>
    public sealed class LocalUser
    {
        public static LocalUser current { get; private set; }
        readonly HashSet<UnlockableDef> unlockables = new HashSet<UnlockableDef>();
        readonly List<BaseAchievement> achievements = new List<BaseAchievement>();
        public readonly List<string> grantedAchievements = new List<string>();
        /// <summary>The body the local player controls; the host sets it.</summary>
        public CharacterBody currentBody;
        /// <summary>Signs in a fresh profile, creating every achievement marked RegisterAchievement.</summary>
        public static LocalUser SignIn()
        {
            if (current != null) { current.currentBody = null; current.CheckBody(); }
            current = new LocalUser();
            if (!RoR2Application.instance) RoR2Application.instance = new GameObject("RoR2Application").AddComponent<RoR2Application>();
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types))
            {
                var def = type.GetCustomAttribute<RegisterAchievementAttribute>();
                if (def == null) continue;
                var achievement = (BaseAchievement)Activator.CreateInstance(type);
                achievement.localUser = current; achievement.achievementDef = def;
                current.achievements.Add(achievement);
            }
            return current;
        }
        static Type[] Types(Assembly assembly) { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }
        public bool HasUnlockable(UnlockableDef unlockable) => unlockables.Contains(unlockable);
        /// <summary>Earns the unlockable, as a saved game or a granted achievement does.</summary>
        public void GrantUnlockable(UnlockableDef unlockable) => unlockables.Add(unlockable);
        internal void CheckBody() { foreach (var a in achievements) a.CheckBody(currentBody); }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public RegisterAchievementAttribute achievementDef;
        BaseServerAchievement serverAchievement;
        bool bodyMet;
        protected virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        protected virtual void OnBodyRequirementMet() { }
        protected virtual void OnBodyRequirementBroken() { }
        internal void CheckBody(CharacterBody body)
        {
            var required = LookUpRequiredBodyIndex();
            bool met = required != BodyIndex.None && body && body.bodyIndex == required;
            if (met == bodyMet) return;
            bodyMet = met;
            if (met) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }
        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack == (serverAchievement != null) || achievementDef.serverTrackerType == null) return;
            if (shouldTrack) { serverAchievement = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType); serverAchievement.achievement = this; serverAchievement.OnInstall(); }
            else { serverAchievement.OnUninstall(); serverAchievement = null; }
        }
        /// <summary>Records the achievement once and earns its reward for the local user.</summary>
        public void Grant()
        {
            if (localUser.grantedAchievements.Contains(achievementDef.identifier)) return;
            localUser.grantedAchievements.Add(achievementDef.identifier);
            var reward = R2APIContentManager.unlockableDefs.FirstOrDefault(u => u.cachedName == achievementDef.unlockableRewardIdentifier);
            if (reward) localUser.GrantUnlockable(reward);
        }
    }

    public abstract class BaseServerAchievement
    {
        public BaseAchievement achievement;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected CharacterBody GetCurrentBody() => achievement.localUser.currentBody ? achievement.localUser.currentBody : null;
        protected bool IsCurrentBody(CharacterBody body) => body && GetCurrentBody() == body;
        protected void Grant() => achievement.Grant();
    }
}

namespace RoR2.Audio
{
    /// <summary>The sounds played, in order, with the object that played each.</summary>
    public static class SoundLog { public static readonly List<(string sound, GameObject source)> played = new List<(string, GameObject)>(); }
}

namespace RoR2.ContentManagement
{
    public sealed class AssetOrDirectReference<T> where T : UnityEngine.Object { public T directRef; }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval, attackSpeedBuffsRestockSpeed_Multiplier = 1f;
        public bool fullRestockOnAssign = true, resetCooldownTimerOnUse, beginSkillCooldownOnSkillEnd, attackSpeedBuffsRestockSpeed,
            cancelSprintingOnActivation, canceledFromSprinting, isCombatSkill, mustKeyPress;
        public virtual Sprite GetCurrentIcon(GenericSkill skill) => icon;
        public virtual bool IsReady(GenericSkill skill) => skill.stock >= requiredStock;
        /// <summary>Recharges for the step, faster with attack speed where attackSpeedBuffsRestockSpeed.</summary>
        public virtual void OnFixedUpdate(GenericSkill skill, float deltaTime) =>
            skill.RunRecharge(deltaTime * (attackSpeedBuffsRestockSpeed ? 1f + (skill.characterBody.attackSpeed - 1f) * attackSpeedBuffsRestockSpeed_Multiplier : 1f));
    }

    public sealed class SkillFamily : ScriptableObject
    {
        public struct Variant { public SkillDef skillDef; public UnlockableDef unlockableDef; public ViewablesCatalog.Node viewableNode; }
        public Variant[] variants = new Variant[0];
        public int defaultVariantIndex;
    }
}

namespace RoR2.Projectile
{
    public sealed class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string ghostPrefabAddress;
        public float procCoefficient = 1f;
        private AssetOrDirectReference<GameObject> ghostAssetOrDirectReference;
    }
    public sealed class ProjectileSimple : MonoBehaviour { public float desiredForwardSpeed, lifetime = 5f; public bool oscillate; }
    public sealed class ProjectileSingleTargetImpact : MonoBehaviour { public bool destroyOnWorld, destroyWhenNotAlive; }
    public sealed class ProjectileSteerTowardTarget : MonoBehaviour { }
    public sealed class ProjectileSphereTargetFinder : MonoBehaviour { }
    public sealed class ProjectileTargetComponent : MonoBehaviour { }
    public sealed class ProjectileStickOnImpact : MonoBehaviour { }
    public sealed class ProjectileOverlapAttack : MonoBehaviour { }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    /// <summary>Keeps every projectile fired, in order; the host reads them.</summary>
    public sealed class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();
        public readonly List<FireProjectileInfo> fired = new List<FireProjectileInfo>();
        /// <summary>
        /// Nothing is spawned: the request is only recorded, unlike the game, which instantiates
        /// the projectile prefab from the fire info.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => fired.Add(fireProjectileInfo);
    }
}

namespace RoR2.UI
{
    public sealed class HUD : MonoBehaviour
    {
        static readonly List<HUD> instancesList = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = instancesList.AsReadOnly();
        public static Action<HUD> onHudTargetChangedGlobal;
        public SkillIcon[] skillIcons;
        GameObject target;
        /// <summary>The body the HUD shows; setting it raises onHudTargetChangedGlobal.</summary>
        public GameObject targetBodyObject { get => target; set { target = value; onHudTargetChangedGlobal?.Invoke(this); } }
        void Awake()
        {
            instancesList.Add(this);
            skillIcons = Enumerable.Range(0, 4).Select(i => SkillIcon.Part<SkillIcon>(transform, "SkillIcon" + i)).ToArray();
        }
        void OnDestroy() => instancesList.Remove(this);
        void Update()
        {
            var skills = target ? target.GetComponent<SkillLocator>() : null;
            var slots = skills ? new[] { skills.primary, skills.secondary, skills.utility, skills.special } : new GenericSkill[4];
            for (int i = 0; i < 4; i++) skillIcons[i].targetSkill = slots[i];
        }
    }

    /// <summary>Shows the skill's current icon, greyed with the seconds left and a panel while it recharges.</summary>
    public sealed class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public UnityEngine.UI.Image iconImage, cooldownRemapPanel;
        private UnityEngine.UI.Text cooldownText;
        void Awake()
        {
            iconImage = Part<UnityEngine.UI.Image>(transform, "IconImage");
            cooldownRemapPanel = Part<UnityEngine.UI.Image>(transform, "CooldownPanel");
            cooldownText = Part<UnityEngine.UI.Text>(transform, "CooldownText");
        }
        internal static T Part<T>(Transform parent, string partName) where T : Component
        {
            var go = new GameObject(partName);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
        void Update()
        {
            if (!targetSkill || !targetSkill.skillDef) return;
            bool recharging = targetSkill.stock < targetSkill.maxStock;
            iconImage.sprite = targetSkill.skillDef.GetCurrentIcon(targetSkill);
            iconImage.color = recharging ? Color.grey : Color.white;
            cooldownText.enabled = cooldownRemapPanel.enabled = recharging;
            cooldownText.text = recharging ? Mathf.CeilToInt(targetSkill.cooldownRemaining).ToString() : "";
        }
    }
}

namespace RoR2
{
    /// <summary>The game's prefabs by resource path: HuntressBody and Arrow; null for any other path.</summary>
    public static class LegacyResourcesAPI
    {
        static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            // Only these two paths give a prefab, unlike the game, which loads any asset found
            // under the given resources path.
            if (!loaded.TryGetValue(path, out var prefab))
                prefab = loaded[path] = path == "Prefabs/CharacterBodies/HuntressBody" ? Huntress() : path == "Prefabs/Projectiles/Arrow" ? Arrow() : null;
            return prefab as T;
        }
        static GameObject Part(GameObject parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name, false);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }
        static GameObject Huntress()
        {
            var root = new GameObject("HuntressBody", false);
            var body = root.AddComponent<CharacterBody>();
            body.bodyIndex = BodyCatalog.FindBodyIndex("HuntressBody");
            root.AddComponent<NetworkIdentity>();
            root.AddComponent<CharacterMotor>();
            var health = root.AddComponent<HealthComponent>();
            root.AddComponent<HuntressTracker>();
            EntityStateMachine Machine(string name)
            {
                var m = root.AddComponent<EntityStateMachine>();
                m.customName = name; m.initialStateType = m.mainStateType = new SerializableEntityStateType(typeof(Idle));
                return m;
            }
            root.AddComponent<NetworkStateMachine>().Set(Machine("Body"), Machine("Weapon"));
            GenericSkill Skill(string token, string machine, float cooldown)
            {
                var def = ScriptableObject.CreateInstance<SkillDef>();
                def.name = def.skillName = token; def.skillNameToken = token + "_NAME"; def.skillDescriptionToken = token + "_DESCRIPTION";
                def.activationState = new SerializableEntityStateType(typeof(Idle)); def.activationStateMachineName = machine;
                def.interruptPriority = InterruptPriority.Skill; def.baseRechargeInterval = cooldown;
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.variants = new[] { new SkillFamily.Variant { skillDef = def, viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false) } };
                var skill = root.AddComponent<GenericSkill>(); skill.skillFamily = family;
                return skill;
            }
            var skills = root.AddComponent<SkillLocator>();
            skills.primary = Skill("HUNTRESS_PRIMARY", "Weapon", .5f); skills.secondary = Skill("HUNTRESS_SECONDARY", "Weapon", 7f);
            skills.utility = Skill("HUNTRESS_UTILITY", "Body", 7f); skills.special = Skill("HUNTRESS_SPECIAL", "Weapon", 12f);
            var model = Part(root, "mdlHuntress", Vector3.zero);
            model.AddComponent<CharacterModel>();
            model.AddComponent<Animator>().layers.AddRange(new[] { "Base Layer", "Gesture, Override", "Gesture, Additive" });
            model.AddComponent<ChildLocator>();
            Part(model, "Muzzle", new Vector3(.3f, 1.4f, .6f));
            var hurtBox = Part(model, "HurtBox", new Vector3(0f, 1f, 0f));
            hurtBox.layer = LayerIndex.entityPrecise.intVal;
            hurtBox.AddComponent<SphereCollider>().radius = .6f;
            hurtBox.AddComponent<HurtBox>().healthComponent = health;
            root.AddComponent<ModelLocator>().modelTransform = model.transform;
            return root;
        }
        static GameObject Arrow()
        {
            var arrow = new GameObject("Arrow", false);
            arrow.AddComponent<NetworkIdentity>();
            arrow.AddComponent<ProjectileController>().ghostPrefab = new GameObject("ArrowGhost", false);
            arrow.AddComponent<ProjectileSimple>().desiredForwardSpeed = 80f;
            arrow.AddComponent<Rigidbody>();
            arrow.AddComponent<ProjectileSteerTowardTarget>();
            arrow.AddComponent<ProjectileSphereTargetFinder>();
            arrow.AddComponent<ProjectileTargetComponent>();
            arrow.AddComponent<ProjectileStickOnImpact>();
            arrow.AddComponent<ProjectileOverlapAttack>();
            return arrow;
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age, fixedAge;
        public GameObject gameObject => outer.gameObject;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected Ray GetAimRay() => characterBody.aimRay;
        Transform Model => characterBody && characterBody.modelLocator ? characterBody.modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => Model ? Model.GetComponent<Animator>() : null;
        protected Transform FindModelChild(string childName) => Model && Model.GetComponent<ChildLocator>() ? Model.GetComponent<ChildLocator>().FindChild(childName) : null;
        /// <summary>Plays the state from its start on the layer, at the rate that makes a one-second clip last duration.</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            // The rate assumes a one-second clip, unlike the game, which sets playbackRateParam to
            // the clip's length divided by duration.
            var animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer < 0) return;
            animator.SetFloat(playbackRateParam, 1f / duration);
            animator.Play(animationStateName, layer, 0f);
        }
        /// <summary>Keeps the body facing its aim for the duration.</summary>
        protected void StartAimMode(float duration = 2f, bool snap = false) { if (characterBody) characterBody.aimTimer = Mathf.Max(characterBody.aimTimer, duration); }
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat, critStat;
        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage; attackSpeedStat = characterBody.attackSpeed; critStat = characterBody.crit;
        }
        /// <summary>True with the crit chance, in percent.</summary>
        protected bool RollCrit() => UnityEngine.Random.Range(0f, 100f) < critStat;
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
        /// <summary>Whether the key of the skill that started this state is held.</summary>
        protected bool IsKeyDownAuthority() => activatorSkillSlot && activatorSkillSlot.keyDown;
    }

    public class Idle : EntityState { }
}
