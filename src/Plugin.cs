/*
 * Replaces Huntress's primary, secondary and special skills when the plugin loads. It builds two
 * straight-flying arrow projectiles, tinted icons, a timed buff and an extra entity state machine
 * on the Huntress body prefab. Config entries are bound first, because the skill cooldowns and
 * description numbers read them later in the same Awake. On the server, each critical direct skill
 * hit sends a CriticalRefundMessage to clients. Only the client with authority over the attacker
 * applies it, through LastChoiceController, which holds refunds while the buff runs and releases
 * them once the buff is gone. Aim and Fire are shared helpers that skill states call to shoot.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.ContentManagement;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.UI;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.Networking;
namespace HuntressUnbound
{
    /// <summary>
    /// Every listed R2API module is a hard dependency, so the plugin loads only when they are
    /// present. NetworkCompatibility makes all players run this exact mod version, which the custom
    /// refund message and the added state machine depend on.
    /// </summary>
    [BepInPlugin("com.ellador.huntressunbound", "Huntress Reborn", "1.1.0"), BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency), BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency), BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency), BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency), BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency), NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Arrow and Volley are built by MakeArrow, which assigns SlimArrowGhost as their ghost, so
        /// the ghost must be loaded first.
        /// </summary>
        internal static GameObject Arrow, Volley, SlimArrowGhost;
        internal static BuffDef LastChoiceBuff;
        internal static Sprite PrimaryIcon, SecondaryIcon, SpecialIcon, ChargedIcon, ActiveSpecialIcon;
        /// <summary>
        /// Skill cooldowns and description text copy .Value once during Awake. ApplyStats,
        /// GetChargeDuration, Activate and the refund amount read their values each time they run.
        /// </summary>
        internal static ConfigEntry<float> BuffDuration, BuffCooldown, AttackBonus, MoveBonus, CritBonus, CritRefund, ChargeTime, Cooldown, Slow, Speed, CritSpeed, Cone, PrimaryInterval;
        /// <summary>
        /// Unscaled time before which LateUpdate skips its HUD rescan.
        /// </summary>
        float nextIconScan;
        /// <summary>
        /// Incremented on every AttachCooldownDisplays call that receives a live HUD.
        /// </summary>
        public static int HudIconScans;
        private void Awake()
        {
            HUD.onHudTargetChangedGlobal += AttachCooldownDisplays;
            // Each AcceptableValueRange bounds what BepInEx accepts. For example, ShotInterval
            // stays between 0.1 and 5 seconds.
            PrimaryInterval = Config.Bind("Primary", "ShotInterval", .5f, new ConfigDescription("Minimum seconds between shots at base attack speed.", new AcceptableValueRange<float>(.1f, 5f)));
            ChargeTime = Config.Bind("Secondary", "ChargeTime", 1.2f, new ConfigDescription("Base seconds to full charge at 1.0 attack speed; divided by attack speed.", new AcceptableValueRange<float>(.1f, 10f)));
            Cooldown = Config.Bind("Secondary", "Cooldown", 6f, new ConfigDescription("Recharge seconds.", new AcceptableValueRange<float>(.1f, 60f)));
            Slow = Config.Bind("Secondary", "MovementMultiplier", .8f, new ConfigDescription("Movement multiplier while drawing.", new AcceptableValueRange<float>(.1f, 1f)));
            Speed = Config.Bind("Primary", "ArrowSpeed", 120f, new ConfigDescription("Arrow speed in metres per second.", new AcceptableValueRange<float>(1f, 1000f)));
            CritSpeed = Config.Bind("Primary", "CriticalSpeedMultiplier", 1.5f, new ConfigDescription("Critical primary arrow speed multiplier.", new AcceptableValueRange<float>(1f, 5f)));
            Cone = Config.Bind("Secondary", "ConeHalfAngle", 8f, new ConfigDescription("Half angle of horizontal five-arrow fan, degrees.", new AcceptableValueRange<float>(1f, 45f)));
            BuffDuration = Config.Bind("Special", "Duration", 8f, new ConfigDescription("Base buff duration.", new AcceptableValueRange<float>(1f, 60f)));
            BuffCooldown = Config.Bind("Special", "Cooldown", 35f, new ConfigDescription("Cooldown starts after the buff ends.", new AcceptableValueRange<float>(1f, 120f)));
            AttackBonus = Config.Bind("Special", "AttackSpeedBonus", .5f, new ConfigDescription("Additive attack speed bonus.", new AcceptableValueRange<float>(0f, 5f)));
            MoveBonus = Config.Bind("Special", "MovementSpeedBonus", .3f, new ConfigDescription("Additive movement speed bonus.", new AcceptableValueRange<float>(0f, 5f)));
            CritBonus = Config.Bind("Special", "CritDamageBonus", .5f, new ConfigDescription("Added to critical damage multiplier (2.0 becomes 2.5).", new AcceptableValueRange<float>(0f, 5f)));
            CritRefund = Config.Bind("Special", "CooldownReductionPerCriticalHit", .5f, new ConfigDescription("Cooldown seconds refunded per critical direct skill hit, including during the buff.", new AcceptableValueRange<float>(0f, 5f)));
            // The message type has to be registered before OnServerDamage can send it.
            NetworkingAPI.RegisterMessageType<CriticalRefundMessage>();
            RecalculateStatsAPI.GetStatCoefficients += ApplyStats;
            GlobalEventManager.onServerDamageDealt += OnServerDamage;
            // Any failure is logged and then rethrown, so a half-finished registration is reported
            // rather than silently ignored.
            try
            {
                PrimaryIcon = LoadIcon("primary");
                SecondaryIcon = LoadIcon("secondary");
                // A tinted icon can only be derived after its source is loaded, so each
                // CreateChargedIcon call follows its LoadIcon.
                ChargedIcon = CreateChargedIcon(PrimaryIcon);
                SpecialIcon = LoadIcon("special");
                ActiveSpecialIcon = CreateChargedIcon(SpecialIcon);
                // Runs before AddSkill, which reads HuntressUnlocks.SalveUnlock and ApexUnlock
                // when it builds variants.
                HuntressUnlocks.Register();
                // WaitForCompletion blocks, so the ghost exists before MakeArrow uses it.
                SlimArrowGhost = Addressables.LoadAssetAsync<GameObject>("RoR2/Junk/Huntress/ArrowGhost.prefab").WaitForCompletion();
                Arrow = MakeArrow("HU_PrecisionArrow", 1f);
                // The volley arrow gets a proc coefficient of 0.7; the single precision arrow gets
                // 1.0.
                Volley = MakeArrow("HU_VolleyArrow", .7f);
                ContentAddition.AddEntityState<PrecisionShot>(out _);
                ContentAddition.AddEntityState<DrawShot>(out _);
                ContentAddition.AddEntityState<ReleaseShot>(out _);
                ContentAddition.AddEntityState<LastChoice>(out _);
                // Missing the body aborts everything through the catch below.
                GameObject body = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/HuntressBody");
                if (!body) throw new InvalidOperationException("HuntressBody missing");
                // A separate machine named HU_Instinct lets the special run without occupying the
                // Weapon machine. AddSkill targets it by this exact name, and it idles until the
                // special sets a state.
                var special = body.AddComponent<EntityStateMachine>(); special.customName = "HU_Instinct"; special.initialStateType = special.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));
                var network = body.GetComponent<NetworkStateMachine>();
                // NetworkStateMachine keeps a private array of the machines it syncs. Appending
                // the new machine there puts its states under network sync as well. If the field
                // were renamed, GetField would return null and the GetValue call would throw.
                var fieldInfo = typeof(NetworkStateMachine).GetField("stateMachines", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                var machines = (EntityStateMachine[])fieldInfo.GetValue(network);
                Array.Resize(ref machines, machines.Length + 1);
                machines[machines.Length - 1] = special;
                fieldInfo.SetValue(network, machines);
                var skills = body.GetComponent<SkillLocator>();
                // Added to the prefab, so every spawned Huntress carries these components.
                body.AddComponent<UnboundTrackerControl>();
                body.AddComponent<LastChoiceController>();
                body.AddComponent<LastChoiceVisual>();
                // canStack is false, and Activate also refuses to reapply the buff while it is
                // present, so a recast cannot extend it.
                LastChoiceBuff = ScriptableObject.CreateInstance<BuffDef>(); LastChoiceBuff.name = "HU_LastChoice"; LastChoiceBuff.buffColor = Color.white; LastChoiceBuff.canStack = false; LastChoiceBuff.isDebuff = false; LastChoiceBuff.iconSprite = LoadIcon("apex-buff");
                ContentAddition.AddBuffDef(LastChoiceBuff);
                // With keypress false, the primary fires while the key is held, and attack speed
                // shortens its PrimaryInterval recharge.
                AddSkill(skills.primary.skillFamily, typeof(PrecisionShot), "HU_PRIMARY", "Wahrer Schuss", "Verschieße einen präzisen Pfeil ohne Zielsuche für <style=cIsDamage>150% Schaden</style>. Kritische Pfeile fliegen schneller.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>", PrimaryInterval.Value, false);
                // With keypress true, the cooldown starts only when the skill's state ends, after
                // release, and attack speed does not shorten it.
                AddSkill(skills.secondary.skillFamily, typeof(DrawShot), "HU_SECONDARY", "Salve", "Kurz loslassen: <style=cIsDamage>5 × 200% Schaden</style> als horizontaler Fächer mit gleichen Abständen. Halten bis die Pfeilspitze blinkt: ein nicht durchbohrender Pfeil für <style=cIsDamage>500% Schaden</style>, der das erste Ziel <style=cIsUtility>1 Sekunde betäubt</style>. Volle Aufladung lässt Huntress einmal aufblitzen. Die Ladezeit skaliert mit Angriffstempo. Während des Ladens leicht verlangsamt.\n\nProc-Koeffizient: <style=cIsDamage>0,7 je Salvenpfeil</style> / <style=cIsDamage>1,0 aufgeladen</style>", Cooldown.Value, true);
                // Number formats with German separators. With the defaults, AttackBonus 0.5 shows
                // as "50" and CritRefund 0.5 shows as "0,5". The special flag selects
                // LastChoiceSkillDef on the HU_Instinct machine.
                AddSkill(skills.special.skillFamily, typeof(LastChoice), "HU_SPECIAL", "Apex Instinkt", "Erhalte für " + Number(BuffDuration.Value) + " Sekunden <style=cIsDamage>+" + Number(AttackBonus.Value * 100f) + "% Angriffstempo</style>, <style=cIsUtility>+" + Number(MoveBonus.Value * 100f) + "% Bewegungstempo</style> und <style=cIsDamage>+" + Number(CritBonus.Value * 100f) + " Prozentpunkte Kritschaden</style> (standardmäßig 200% → 250%). Jeder kritische Treffer reduziert die Abklingzeit um <style=cIsUtility>" + Number(CritRefund.Value) + " Sekunden</style>, auch außerhalb des Buffs. Krits während des Buffs werden auf den anschließenden Cooldown angerechnet.\n\nBasis-Cooldown: " + Number(BuffCooldown.Value) + " Sekunden nach Buffende.", BuffCooldown.Value, true, true);
                Logger.LogInfo("Huntress Unbound registered: 3 skills, 4 states, 2 projectiles, 1 buff.");
            }
            catch (Exception exception) { Logger.LogError(exception); throw; }
        }
        /// <summary>
        /// Scans inactive icons too, and skips any icon that already has a display, so repeated
        /// calls never add duplicates.
        /// </summary>
        static void AttachCooldownDisplays(HUD hud)
        {
            if(!hud)return; HudIconScans++;
            foreach(var icon in hud.GetComponentsInChildren<SkillIcon>(true))if(!icon.GetComponent<SpecialCooldownDisplay>())icon.gameObject.AddComponent<SpecialCooldownDisplay>();
        }
        void LateUpdate()
        {
            // Throttled to once per unscaled second, so the scan keeps running while the game is
            // paused. It also catches icons created after the HUD target-change event.
            if(Time.unscaledTime<nextIconScan)return; nextIconScan=Time.unscaledTime+1f;
            foreach(var hud in HUD.readOnlyInstanceList)AttachCooldownDisplays(hud);
        }
        private void OnDestroy()
        {
            // Removes the three static handlers that Awake added.
            HUD.onHudTargetChangedGlobal -= AttachCooldownDisplays;
            RecalculateStatsAPI.GetStatCoefficients -= ApplyStats;
            GlobalEventManager.onServerDamageDealt -= OnServerDamage;
        }
        private static void ApplyStats(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The null check covers stat recalculation that happens before Awake creates the buff.
            // The bonuses are additive: a crit damage multiplier of 2.0 plus 0.5 becomes 2.5.
            if (LastChoiceBuff && body.HasBuff(LastChoiceBuff))
            {
                args.attackSpeedMultAdd += AttackBonus.Value;
                args.moveSpeedMultAdd += MoveBonus.Value;
                args.critDamageMultAdd += CritBonus.Value;
            }
        }
        private static void OnServerDamage(DamageReport report)
        {
            // Refunds are decided only on the server. They need a critical direct skill hit that
            // dealt positive damage.
            if (!NetworkServer.active || !report.attackerBody || !report.victimBody || !report.damageInfo.crit || report.damageDealt<=0f || !HuntressUnlocks.DirectSkill(report.damageInfo))return;
            // Same-team hits never refund. The attacker's special slot must currently hold
            // HU_SPECIAL. The message goes to all clients, and each one checks authority on
            // receipt.
            if (report.attackerTeamIndex==report.victimTeamIndex)return; var skills=report.attackerBody.skillLocator; if(!skills||!skills.special||!skills.special.skillDef||skills.special.skillDef.skillName!="HU_SPECIAL")return;
            var identity=report.attackerBody.GetComponent<NetworkIdentity>();
            if(identity)new CriticalRefundMessage { bodyId=identity.netId, seconds=CritRefund.Value }.Send(NetworkDestination.Clients);
        }
        /// <summary>
        /// Example: a ChargeTime of 1.2 at attack speed 1.5 gives 0.8 seconds. The 0.01 floor stops
        /// division by zero or by a negative value.
        /// </summary>
        internal static float GetChargeDuration(float attackSpeed) { return ChargeTime.Value / Mathf.Max(.01f, attackSpeed); }
        /// <summary>
        /// Needs a CPU-readable source texture, which textures from LoadImage are. Each pixel
        /// becomes red from its brightest channel, and alpha is kept. For example, (0.2, 0.8, 0.4)
        /// has a luminance of 0.8 and becomes (0.8, 0.096, 0.056).
        /// </summary>
        static Sprite CreateChargedIcon(Sprite source)
        {
            Texture2D sourceTexture = source.texture;
            Texture2D texture = new Texture2D(sourceTexture.width, sourceTexture.height, TextureFormat.RGBA32, false);
            Color[] pixels = sourceTexture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                float luminance = Mathf.Max(pixels[i].r, Mathf.Max(pixels[i].g, pixels[i].b));
                pixels[i] = new Color(luminance, luminance * .12f, luminance * .07f, pixels[i].a);
            }
            texture.SetPixels(pixels); texture.Apply();
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
            sprite.name = "HU_ChargedRedIcon"; return sprite;
        }
        static Sprite LoadIcon(string name)
        {
            // Reads the embedded PNG in a loop because Read may return fewer bytes than asked. A
            // zero-byte read before the buffer is full means the stream is truncated.
            Assembly assembly = Assembly.GetExecutingAssembly(); using (Stream stream = assembly.GetManifestResourceStream("HuntressUnbound.Icons." + name + ".png")) { if (stream == null) throw new InvalidOperationException("Missing embedded skill icon: " + name); byte[] bytes=new byte[(int)stream.Length]; int offset=0; while(offset<bytes.Length){ int read=stream.Read(bytes,offset,bytes.Length-offset); if(read==0)throw new EndOfStreamException(); offset+=read; }
                // The 2×2 texture is resized by LoadImage to the PNG's size. A false return means
                // the bytes did not decode.
                Texture2D texture=new Texture2D(2,2,TextureFormat.RGBA32,false); texture.name="HU_"+name+"_Texture"; texture.filterMode=FilterMode.Bilinear; texture.wrapMode=TextureWrapMode.Clamp; if(!ImageConversion.LoadImage(texture,bytes))throw new InvalidOperationException("Invalid skill icon: "+name); Sprite sprite=Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(.5f,.5f),100f);sprite.name="HU_"+name+"_Icon";return sprite; }
        }
        /// <summary>
        /// Uses German culture with up to two decimals: 1.5 becomes "1,5", 50 becomes "50" and
        /// 0.125 becomes "0,13".
        /// </summary>
        static string Number(float value) { return value.ToString("0.##", CultureInfo.GetCultureInfo("de-DE")); }
        /// <summary>
        /// Clones the stock arrow and strips its homing, target-finding, sticking and overlap
        /// behaviours, leaving a straight single-target projectile.
        /// </summary>
        static GameObject MakeArrow(string name, float proc)
        {
            GameObject full = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/Arrow");
            if (!full) throw new InvalidOperationException("Arrow prefab missing");
            GameObject arrow = PrefabAPI.InstantiateClone(full, name);
            foreach (var c in arrow.GetComponents<MonoBehaviour>())
            {
                string n = c.GetType().Name;
                // Components are matched by type name. The array was fetched beforehand, so
                // destroying components during the loop is fine. DestroyImmediate removes them
                // before the prefab is registered below.
                if (n.Contains("Steer") || n.Contains("TargetFinder") || n == "ProjectileTargetComponent" || n.Contains("StickOnImpact") || n.Contains("OverlapAttack")) UnityEngine.Object.DestroyImmediate(c);
            }
            // 120 is only the default speed, because Fire passes a speedOverride for each shot.
            var simple = arrow.GetComponent<ProjectileSimple>(); if (!simple) simple = arrow.AddComponent<ProjectileSimple>(); simple.desiredForwardSpeed = 120f; simple.lifetime = 10f; simple.oscillate = false;
            // Without gravity the arrow flies straight. Continuous detection keeps fast arrows
            // from passing through thin colliders.
            var rigidbody = arrow.GetComponent<Rigidbody>(); if (rigidbody) { rigidbody.useGravity = false; rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic; }
            // The ghost is set on the direct field, the address is cleared and the private
            // reference is replaced, so the controller resolves SlimArrowGhost and not the ghost
            // the clone inherited.
            var controller = arrow.GetComponent<ProjectileController>(); controller.procCoefficient = proc; controller.ghostPrefab = SlimArrowGhost; controller.ghostPrefabAddress = null; var ghostReference=new AssetOrDirectReference<GameObject>(); ghostReference.directRef=SlimArrowGhost; typeof(ProjectileController).GetField("ghostAssetOrDirectReference", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(controller, ghostReference);
            var impact = arrow.GetComponent<ProjectileSingleTargetImpact>(); if (!impact) impact = arrow.AddComponent<ProjectileSingleTargetImpact>(); impact.destroyOnWorld = true; impact.destroyWhenNotAlive = true;
            ContentAddition.AddProjectile(arrow); return arrow;
        }
        static void AddSkill(SkillFamily family, Type state, string token, string title, string text, float cooldown, bool keypress, bool special=false)
        {
            // The special uses LastChoiceSkillDef, HU_SECONDARY uses ChargedShotSkillDef, and any
            // other token gets a plain SkillDef.
            SkillDef def = special ? ScriptableObject.CreateInstance<LastChoiceSkillDef>() : (token == "HU_SECONDARY" ? ScriptableObject.CreateInstance<ChargedShotSkillDef>() : ScriptableObject.CreateInstance<SkillDef>());
            def.skillName = token; def.name = token;
            def.skillNameToken = token + "_NAME"; def.skillDescriptionToken = token + "_DESC"; HuntressLocale.Add(def.skillNameToken, title); HuntressLocale.Add(def.skillDescriptionToken, text);
            // The secondary gets PrioritySkill, which ranks above the Skill priority given to the
            // primary on the same Weapon machine.
            def.icon = token == "HU_PRIMARY" ? PrimaryIcon : (token == "HU_SECONDARY" ? SecondaryIcon : SpecialIcon); def.activationState = new SerializableEntityStateType(state); def.activationStateMachineName = special ? "HU_Instinct" : "Weapon"; def.interruptPriority = token == "HU_SECONDARY" ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
            // Each skill has one stock that refills fully when assigned.
            def.baseMaxStock = 1; def.baseRechargeInterval = cooldown; def.rechargeStock = 1; def.requiredStock = 1; def.stockToConsume = 1; def.fullRestockOnAssign = true; def.resetCooldownTimerOnUse = true; def.beginSkillCooldownOnSkillEnd = keypress; def.attackSpeedBuffsRestockSpeed = !keypress; def.attackSpeedBuffsRestockSpeed_Multiplier = 1f;
            def.cancelSprintingOnActivation = !special; def.canceledFromSprinting = false; def.isCombatSkill = !special; def.mustKeyPress = keypress;
            ContentAddition.AddSkillDef(def);
            // Appending keeps the existing variants, and the new variant's index is its position
            // at the end.
            Array.Resize(ref family.variants, family.variants.Length + 1);
            // Only the primary variant has no unlockable.
            family.variants[family.variants.Length - 1] = new SkillFamily.Variant { skillDef = def, unlockableDef = token == "HU_SECONDARY" ? HuntressUnlocks.SalveUnlock : (token == "HU_SPECIAL" ? HuntressUnlocks.ApexUnlock : null), viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false) };
        }
        /// <summary>
        /// Returns a ray from the muzzle toward whatever lies under the screen centre, so shots
        /// leave the bow yet land where the camera points.
        /// </summary>
        internal static Ray Aim(GameObject owner, Ray original)
        {
            Ray aim = CameraRigController.ModifyAimRayIfApplicable(original, owner, out _);
            // Only a machine whose camera rig targets the owner replaces the ray with the
            // viewport-centre ray. Other machines keep the adjusted original.
            foreach (var rig in CameraRigController.readOnlyInstancesList) if (rig.target == owner && rig.sceneCam) { aim = rig.sceneCam.ViewportPointToRay(new Vector3(.5f, .5f, 0f)); break; }
            Vector3 origin = original.origin;
            var model=owner.GetComponent<ModelLocator>();
            // Falls back to the original origin when the model, ChildLocator or Muzzle is absent.
            if(model&&model.modelTransform){var children=model.modelTransform.GetComponent<ChildLocator>();if(children){var muzzle=children.FindChild("Muzzle");if(muzzle)origin=muzzle.position;}}
            float maxDistance = 1000f;
            RaycastHit[] hits = Physics.RaycastAll(aim, maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits unordered, so they are sorted by distance to take the
            // nearest valid hit.
            Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            // With no valid hit, the arrow aims at a point 1000 m along the aim ray.
            Vector3 aimed = aim.GetPoint(maxDistance);
            foreach (var hit in hits)
            {
                if (hit.collider.transform.IsChildOf(owner.transform)) continue;
                HurtBox box = hit.collider.GetComponent<HurtBox>();
                if (box && box.healthComponent && box.healthComponent.gameObject == owner) continue;
                // Skips hits no more than 0.05 ahead of the muzzle along the aim direction, such
                // as geometry between the camera and the bow.
                if (Vector3.Dot(hit.point - origin, aim.direction) <= .05f) continue;
                aimed = hit.point;
                break;
            }
            Vector3 delta = aimed - origin;
            // If the target point almost coincides with the muzzle, the aim direction is used
            // instead of normalising a near-zero vector.
            return new Ray(origin, delta.sqrMagnitude > 0.0001f ? delta.normalized : aim.direction);
        }
        internal static DamageType ArrowDamageType(bool charged)
        {
            return charged ? DamageType.Stun1s : DamageType.Generic;
        }
        internal static void Fire(BaseState state, GameObject owner, Ray ray, Vector3 direction, float damage, bool crit, float speed, bool volley)
        {
            // Only a non-volley shot fired from ReleaseShot stuns. PrecisionShot counts as primary
            // damage, and every other state counts as secondary. Position comes from the ray,
            // while direction is passed separately, so fan arrows share one origin.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = volley ? Volley : Arrow, position = ray.origin, rotation = Util.QuaternionSafeLookRotation(direction), owner = owner, damage = damage, force = 50f, crit = crit, speedOverride = speed, damageTypeOverride = new DamageTypeCombo { damageType = ArrowDamageType(state is ReleaseShot && !volley), damageSource = state is PrecisionShot ? DamageSource.Primary : DamageSource.Secondary } });
        }
    }
    public sealed class CriticalRefundMessage : INetMessage, ISerializableObject
    {
        public NetworkInstanceId bodyId;
        public float seconds;
        /// <summary>
        /// Deserialize must read the fields in this same order.
        /// </summary>
        public void Serialize(NetworkWriter writer) { writer.Write(bodyId); writer.Write(seconds); }
        public void Deserialize(NetworkReader reader) { bodyId = reader.ReadNetworkId(); seconds = reader.ReadSingle(); }
        public void OnReceived()
        {
            var target = Util.FindNetworkObject(bodyId);
            // Only the machine with authority over the body applies the refund. A missing or
            // non-authoritative body is ignored.
            if (!target || !Util.HasEffectiveAuthority(target)) return;
            var script = target.GetComponent<LastChoiceController>(); if (script) script.Refund(seconds);
        }
    }
    public sealed class LastChoiceController : MonoBehaviour
    {
        CharacterBody body; float pendingRefund;
        void Awake() { body = GetComponent<CharacterBody>(); }
        public void Activate()
        {
            // Server-only, and does nothing while the buff is active.
            if (!NetworkServer.active || !body || body.HasBuff(Plugin.LastChoiceBuff)) return;
            body.AddTimedBuff(Plugin.LastChoiceBuff, Plugin.BuffDuration.Value);
        }
        public void Refund(float seconds)
        {
            if (!body || !Util.HasEffectiveAuthority(gameObject)) return;
            var skill = body.skillLocator.special;
            if (!skill || !skill.skillDef || skill.skillDef.skillName != "HU_SPECIAL") return;
            // While the buff runs, refunds are banked and capped at one full recharge interval.
            // With a 35-second interval, 80 refunds of 0.5 total 40, which is capped to 35.
            if (body.HasBuff(Plugin.LastChoiceBuff)) pendingRefund = Mathf.Min(pendingRefund + seconds, skill.GetFinalRechargeInterval());
            else skill.RunRecharge(seconds);
        }
        public void UpdateCooldown(GenericSkill skill)
        {
            // While the buff is active, the recharge stopwatch is held at zero, so the cooldown
            // starts only after the buff ends.
            if (body && body.HasBuff(Plugin.LastChoiceBuff)) { skill.rechargeStopwatch = 0f; return; }
            // The banked refund is applied once, on the first call after the buff is gone, and
            // then reset.
            if (pendingRefund > 0f) { float refund = pendingRefund; pendingRefund = 0f; skill.RunRecharge(refund); }
        }
    }
}
