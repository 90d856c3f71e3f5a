/*
 * Adds visuals, HUD tweaks, skill definitions and entity states for a reworked Huntress kit, all
 * keyed to shared statics on Plugin (the LastChoiceBuff, icons and config values). One skill state
 * sets the buff through a LastChoiceController. While the buff is up, a cyan overlay shows on the
 * model, the special's icon changes and the special cannot be cast again. The secondary is a
 * hold-to-charge DrawShot that shows a muzzle ChargeVisual and hands its charged flag to
 * ReleaseShot, which fires one heavy shot or a five-shot fan. Two small helpers keep a sliding
 * window of crit times and the pass/fail flags of an attempt.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace HuntressUnbound {
/// <summary>
/// Polls the body every LateUpdate and keeps at most one endless overlay on the current
/// CharacterModel while the body is alive and has the buff.
/// </summary>
public sealed class LastChoiceVisual : MonoBehaviour {
    private CharacterBody body;
    private TemporaryOverlayInstance overlay;
    private CharacterModel visualModel;
    private Material glow;

    private void Awake() { body = GetComponent<CharacterBody>(); }
    private void LateUpdate() {
        // Any missing link in body, modelLocator or modelTransform gives a null model, which makes
        // SetVisual clear the overlay.
        var model = body && body.modelLocator && body.modelLocator.modelTransform
            ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
        SetVisual(model, body && body.healthComponent && body.healthComponent.alive &&
            Plugin.LastChoiceBuff && body.HasBuff(Plugin.LastChoiceBuff));
    }

    internal void SetVisual(CharacterModel model, bool active) {
        // Clears when the buff ends or the model is gone. It also clears when the body now
        // resolves to a different CharacterModel than the one holding the overlay, so the overlay
        // is rebuilt on the new one.
        if (!active || !model || visualModel && visualModel != model) Clear();
        // A live overlay means the glow is already showing on this model, so the method returns
        // instead of stacking a new overlay every frame.
        if (!active || !model || overlay != null) return;
        // Built lazily once per component. It is a copy, so the property edits below don't touch
        // the loaded asset, and OnDestroy destroys it.
        if (!glow) {
            var baseGlow = Addressables.LoadAssetAsync<Material>(
                "RoR2/Base/Huntress/matHuntressFlashExpanded.mat").WaitForCompletion();
            glow = new Material(baseGlow);
            glow.name = "HU_LastChoiceCyanGlow";
            glow.EnableKeyword("FRESNEL");
            glow.SetFloat("_FresnelOn", 1f);
            glow.SetFloat("_FresnelPower", 2.5f);
            glow.SetFloat("_OffsetAmount", 0.025f);
            Color neon = new Color(0.04f, 0.9f, 1.2f, 1f);
            // Each colour is set only if the shader exposes that property, so either name may be
            // missing.
            if (glow.HasProperty("_TintColor")) glow.SetColor("_TintColor", neon);
            if (glow.HasProperty("_Color")) glow.SetColor("_Color", neon);
        }
        visualModel = model;
        overlay = TemporaryOverlayManager.AddOverlay(gameObject);
        overlay.originalMaterial = glow;
        // With infinite duration, no alpha animation and no destroy-on-end, the overlay lasts
        // until Clear destroys it.
        overlay.duration = float.PositiveInfinity;
        overlay.animateShaderAlpha = false;
        overlay.destroyComponentOnEnd = false;
        overlay.AddToCharacterModel(model);
    }
    /// <summary>
    /// Also forgets visualModel, so the next active SetVisual attaches to whatever model it is
    /// given.
    /// </summary>
    private void Clear() { if (overlay != null) { overlay.Destroy(); overlay = null; } visualModel = null; }
    private void OnDisable() { Clear(); }
    private void OnDestroy() { Clear(); if (glow) Destroy(glow); }
}

/// <summary>
/// While HU_SPECIAL has the buff, or HU_SECONDARY is in DrawShot or ReleaseShot, hides the icon's
/// cooldown text and remap panel, forces a white tint and shows the skill's current sprite. It
/// snapshots the prior values first and restores them afterward.
/// </summary>
public sealed class SpecialCooldownDisplay : MonoBehaviour {
    private RoR2.UI.SkillIcon icon;
    private Behaviour cooldown;
    private bool hidden;
    private bool previousEnabled;
    private bool previousPanelEnabled;
    private Color previousColor;

    private void Awake() {
        icon = GetComponent<RoR2.UI.SkillIcon>();
        // cooldownText is read by reflection with public and non-public binding. A value that
        // isn't a Behaviour leaves cooldown null, and LateUpdate then does nothing.
        var field = typeof(RoR2.UI.SkillIcon).GetField("cooldownText",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic);
        cooldown = field.GetValue(icon) as Behaviour;
    }

    private void LateUpdate() {
        if (!icon || !cooldown) return;
        var skill = icon.targetSkill;
        bool unboundState = skill && skill.skillDef && ((skill.skillDef.skillName == "HU_SPECIAL" &&
            skill.characterBody && skill.characterBody.HasBuff(Plugin.LastChoiceBuff)) ||
            (skill.skillDef.skillName == "HU_SECONDARY" && skill.stateMachine &&
            (skill.stateMachine.state is DrawShot || skill.stateMachine.state is ReleaseShot)));
        if (unboundState) {
            // The snapshot is taken only on the transition into the hidden state, so later frames
            // don't record the values this code overrides.
            if (!hidden) {
                previousEnabled = cooldown.enabled;
                previousPanelEnabled = icon.cooldownRemapPanel && icon.cooldownRemapPanel.enabled;
                previousColor = icon.iconImage ? icon.iconImage.color : Color.white;
                hidden = true;
            }
            // Only the snapshot happens once. These overrides are written again on every frame the
            // state lasts.
            cooldown.enabled = false;
            if (icon.iconImage) {
                icon.iconImage.color = Color.white;
                // GetCurrentIcon lets the skill defs below pick the sprite: ActiveSpecialIcon
                // while buffed, or ChargedIcon once DrawShot is full.
                icon.iconImage.sprite = skill.skillDef.GetCurrentIcon(skill);
            }
            if (icon.cooldownRemapPanel) icon.cooldownRemapPanel.enabled = false;
        } else if (hidden) Restore();
    }

    /// <summary>
    /// Puts back the enabled flags and tint from the snapshot and clears hidden, so the next entry
    /// takes a fresh snapshot.
    /// </summary>
    private void Restore() {
        if (cooldown) cooldown.enabled = previousEnabled;
        if (icon) {
            if (icon.cooldownRemapPanel) icon.cooldownRemapPanel.enabled = previousPanelEnabled;
            if (icon.iconImage) icon.iconImage.color = previousColor;
        }
        hidden = false;
    }

    /// <summary>
    /// Covers destruction while the overrides are still applied.
    /// </summary>
    private void OnDestroy() { if (hidden) Restore(); }
}

/// <summary>
/// Special whose icon changes and which reports not ready while the body holds the buff.
/// </summary>
public sealed class LastChoiceSkillDef : SkillDef {
    public override Sprite GetCurrentIcon(GenericSkill skill) {
        bool buffed = skill.characterBody && skill.characterBody.HasBuff(Plugin.LastChoiceBuff);
        return buffed ? Plugin.ActiveSpecialIcon : base.GetCurrentIcon(skill);
    }
    public override bool IsReady(GenericSkill skill) {
        bool buffed = skill.characterBody && skill.characterBody.HasBuff(Plugin.LastChoiceBuff);
        // Even with stock and no cooldown, the skill can't be cast again while the buff lasts.
        return base.IsReady(skill) && !buffed;
    }
    /// <summary>
    /// After the base cooldown tick, passes the skill to the body's LastChoiceController each fixed
    /// step, if the body has one.
    /// </summary>
    public override void OnFixedUpdate(GenericSkill skill, float deltaTime) {
        base.OnFixedUpdate(skill, deltaTime);
        if (skill.characterBody) {
            var controller = skill.characterBody.GetComponent<LastChoiceController>();
            if (controller) controller.UpdateCooldown(skill);
        }
    }
}

/// <summary>
/// Turns the special on through the controller, on the server only. Every peer running the state
/// plays the sound, and the authority returns to main after 0.1 s of fixed time.
/// </summary>
public sealed class LastChoice : EntityStates.BaseSkillState {
    public override void OnEnter() {
        base.OnEnter();
        if (UnityEngine.Networking.NetworkServer.active) {
            var controller = GetComponent<LastChoiceController>();
            if (controller) controller.Activate();
        }
        Util.PlaySound("Play_huntress_shift_start", gameObject);
    }
    public override void FixedUpdate() {
        base.FixedUpdate();
        if (isAuthority && fixedAge >= 0.1f) outer.SetNextStateToMain();
    }
    public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
        return EntityStates.InterruptPriority.PrioritySkill;
    }
}

/// <summary>
/// Turns HuntressTracker off while primary and secondary are both the HU_ skills. disabledByUs
/// makes sure it only turns back on a tracker this component turned off.
/// </summary>
public sealed class UnboundTrackerControl : MonoBehaviour {
    private HuntressTracker tracker;
    private SkillLocator skills;
    private bool disabledByUs;
    private void Awake() { tracker = GetComponent<HuntressTracker>(); skills = GetComponent<SkillLocator>(); }
    private void Update() {
        if (!tracker || !skills || !skills.primary || !skills.secondary) return;
        bool unbound = skills.primary.skillDef && skills.secondary.skillDef &&
            skills.primary.skillDef.skillName == "HU_PRIMARY" &&
            skills.secondary.skillDef.skillName == "HU_SECONDARY";
        // If something else already disabled the tracker, neither branch changes it and
        // disabledByUs stays false, so this component won't re-enable it later.
        if (unbound && tracker.enabled) { tracker.enabled = false; disabledByUs = true; }
        else if (!unbound && disabledByUs) { tracker.enabled = true; disabledByUs = false; }
    }
    private void OnDestroy() { if (disabledByUs && tracker) tracker.enabled = true; }
}

/// <summary>
/// One shot per entry at 1.5× damage. A crit multiplies projectile speed by CritSpeed. The state
/// lasts PrimaryInterval / attack speed: an interval of 0.5 at attack speed 2 gives 0.25 s.
/// </summary>
public sealed class PrecisionShot : EntityStates.BaseSkillState {
    public override void OnEnter() {
        base.OnEnter();
        // Sprinting is cancelled on entry and again every fixed step, so it stays off for the
        // whole state.
        characterBody.isSprinting = false;
        StartAimMode(2f, false);
        PlayAnimation("Gesture, Override", "FireSeekingShot",
            "FireSeekingShot.playbackRate", Plugin.PrimaryInterval.Value / attackSpeedStat, 0f);
        if (isAuthority) {
            var crit = RollCrit();
            // The ray from Plugin.Aim supplies both the origin ray and the shot direction.
            Ray aim = Plugin.Aim(gameObject, GetAimRay());
            Plugin.Fire(this, gameObject, aim, aim.direction, damageStat * 1.5f,
                crit, Plugin.Speed.Value * (crit ? Plugin.CritSpeed.Value : 1f), false);
        }
        Util.PlaySound("Play_huntress_m1_shoot", gameObject);
    }
    public override void FixedUpdate() {
        base.FixedUpdate();
        characterBody.isSprinting = false;
        if (isAuthority && fixedAge >= Plugin.PrimaryInterval.Value / attackSpeedStat)
            outer.SetNextStateToMain();
    }
    public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
        return EntityStates.InterruptPriority.PrioritySkill;
    }
}

/// <summary>
/// Muzzle-attached effect made of a tapered line tip, a hidden flash ring and a looping particle
/// wake. SetProgress scales all three, and reaching full charge fires a ring flash and a particle
/// burst.
/// </summary>
public sealed class ChargeVisual : MonoBehaviour {
    private ParticleSystem wisps;
    private LineRenderer core;
    private LineRenderer flashRing;
    private float progress;
    private float flashRemaining;
    private bool full;
    /// <summary>
    /// Static, so every instance shares one material and generated texture, built on first use.
    /// </summary>
    private static Material energyMaterial;

    public bool IsFullyCharged { get { return full; } }
    public int FullFlashCount { get; private set; }
    public float PlumeWidth { get; private set; }

    /// <summary>
    /// Borrows the default sprite material through a throwaway SpriteRenderer, then swaps in a
    /// generated soft-disc texture.
    /// </summary>
    private static Material GetMaterial() {
        if (energyMaterial) return energyMaterial;
        var source = new GameObject("HU_ParticleMaterialSource");
        var sprite = source.AddComponent<SpriteRenderer>();
        energyMaterial = new Material(sprite.sharedMaterial);
        Destroy(source);
        energyMaterial.name = "HU_ChargeEnergyMaterial";
        energyMaterial.SetColor("_Color", new Color(1.2f, 1.6f, 1.7f, 1f));
        var energy = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        energy.name = "HU_SoftEnergyTexture";
        energy.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++) {
                // Maps pixel columns and rows to -1..1: x = 0 gives -1 and x = 63 gives 1.
                float nx = (x - 31.5f) / 31.5f;
                float ny = (y - 31.5f) / 31.5f;
                // Alpha falloff (1 − r²)², clamped to 0 outside the unit circle so the corners are
                // transparent. At r = 0.5 it gives 0.75² = 0.5625.
                float shape = Mathf.Pow(Mathf.Clamp01(1f - nx * nx - ny * ny), 2f);
                // Perlin noise in 0..1 scales alpha into roughly 0.65..1 for a mottled look.
                float noise = 0.65f + 0.35f * Mathf.PerlinNoise(x * 0.17f, y * 0.17f);
                energy.SetPixel(x, y, new Color(1f, 1f, 1f, shape * noise));
            }
        // Apply(updateMipmaps: false, makeNoLongerReadable: true) uploads the pixels and drops the
        // CPU-side copy.
        energy.Apply(false, true);
        energyMaterial.mainTexture = energy;
        return energyMaterial;
    }

    private LineRenderer MakeLine(string name) {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        var line = go.AddComponent<LineRenderer>();
        // Local space, so the points follow the muzzle object's rotation.
        line.useWorldSpace = false;
        line.sharedMaterial = GetMaterial();
        line.numCapVertices = 4;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        return line;
    }

    private void Awake() {
        core = MakeLine("EnergyTip");
        // Four points along local z from -0.22 to 0.06. The width curve is zero at both ends and
        // widest at 78% of the length.
        core.positionCount = 4;
        core.SetPositions(new[] { new Vector3(0f, 0f, -0.22f),
            new Vector3(0f, 0f, -0.05f), Vector3.zero, new Vector3(0f, 0f, 0.06f) });
        core.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.55f, 0.45f),
            new Keyframe(0.78f, 1f), new Keyframe(1f, 0f));

        flashRing = MakeLine("FullChargeFlash");
        flashRing.loop = true;
        flashRing.positionCount = 32;
        flashRing.enabled = false;

        var wispObject = new GameObject("EnergyWake");
        wispObject.transform.SetParent(transform, false);
        // Turned 180° about Y, so the cone emits backward along -z, away from the aim direction.
        wispObject.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        wisps = wispObject.AddComponent<ParticleSystem>();
        wisps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = wisps.main;
        main.loop = true;
        main.playOnAwake = false;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        main.maxParticles = 160;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.16f, 0.32f);
        main.startColor = new Color(0.6f, 1f, 1f, 0.9f);
        main.gravityModifier = 0f;

        var shape = wisps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 12f;
        shape.radius = 0.015f;

        var colour = wisps.colorOverLifetime;
        colour.enabled = true;
        var tint = new Gradient();
        tint.SetKeys(new[] { new GradientColorKey(new Color(0.65f, 1f, 1f), 0f),
                             new GradientColorKey(new Color(0.04f, 0.6f, 0.85f), 1f) },
                     new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.7f, 0.12f),
                             new GradientAlphaKey(0f, 1f) });
        colour.color = tint;

        var size = wisps.sizeOverLifetime;
        size.enabled = true;
        size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.2f), new Keyframe(0.35f, 1f), new Keyframe(1f, 0f)));

        var noise = wisps.noise;
        noise.enabled = true;
        noise.frequency = 3f;
        noise.scrollSpeed = 0.6f;
        noise.strength = 0.045f;

        var particleRenderer = wisps.GetComponent<ParticleSystemRenderer>();
        particleRenderer.sharedMaterial = GetMaterial();
        particleRenderer.renderMode = ParticleSystemRenderMode.Stretch;
        particleRenderer.lengthScale = 3.5f;
        particleRenderer.velocityScale = 0.035f;
        particleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        particleRenderer.receiveShadows = false;
        // Sets the sizes, speeds and rates for zero progress before the system starts playing.
        SetProgress(0f);
        wisps.Play();
    }

    /// <summary>
    /// Clamps to 0..1, and only exactly 1 counts as full. The flash, the 22-particle burst and
    /// FullFlashCount fire only on the rising edge, so repeated calls at full don't retrigger them,
    /// and dropping below 1 re-arms them.
    /// </summary>
    public void SetProgress(float value) {
        progress = Mathf.Clamp01(value);
        bool wasFull = full;
        full = progress >= 1f;
        if (full && !wasFull) {
            flashRemaining = 0.16f;
            ++FullFlashCount;
            wisps.Emit(22);
        }
        // At progress 0.5: length 0.49, PlumeWidth 0.0275, start speed 0.539–1.029 and 38.5
        // particles/s. At full they jump to 1.6, 0.075 and 105.
        float length = full ? 1.6f : Mathf.Lerp(0.18f, 0.8f, progress);
        PlumeWidth = full ? 0.075f : Mathf.Lerp(0.015f, 0.04f, progress);
        var main = wisps.main;
        main.startSize = new ParticleSystem.MinMaxCurve(PlumeWidth * 0.45f, PlumeWidth);
        main.startSpeed = new ParticleSystem.MinMaxCurve(length * 1.1f, length * 2.1f);
        var emission = wisps.emission;
        emission.rateOverTime = full ? 105f : Mathf.Lerp(12f, 65f, progress);
        var shape = wisps.shape;
        shape.radius = PlumeWidth * 0.45f;
        shape.angle = full ? 20f : 12f;
        core.widthMultiplier = full ? 0.035f : Mathf.Lerp(0.006f, 0.018f, progress);
        core.startColor = new Color(0.6f, 1f, 1f, 0.65f);
        core.endColor = new Color(0.8f, 1f, 1f, full ? 0.95f : 0.6f);
    }

    /// <summary>
    /// Plays the ring over 0.16 s: age runs 0→1, radius 0.04→0.18, and width and alpha fade to 0.
    /// After 0.08 s the age is 0.5, radius 0.11 and width 0.009.
    /// </summary>
    private void Update() {
        if (flashRemaining <= 0f) { flashRing.enabled = false; return; }
        flashRemaining = Mathf.Max(0f, flashRemaining - Time.deltaTime);
        float age = 1f - flashRemaining / 0.16f;
        float radius = Mathf.Lerp(0.04f, 0.18f, age);
        flashRing.enabled = flashRemaining > 0f;
        flashRing.widthMultiplier = 0.018f * (1f - age);
        flashRing.startColor = flashRing.endColor = new Color(0.7f, 1f, 1f, 1f - age);
        // Places 32 evenly spaced points on a circle in the local XY plane, perpendicular to the
        // aim axis.
        for (int i = 0; i < 32; ++i) {
            float angle = i * Mathf.PI * 2f / 32f;
            flashRing.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
        }
    }
}

/// <summary>
/// Shows ChargedIcon only while the skill's state machine is in a DrawShot that reports full
/// charge.
/// </summary>
public sealed class ChargedShotSkillDef : SkillDef {
    public override Sprite GetCurrentIcon(GenericSkill skill) {
        var state = skill.stateMachine ? skill.stateMachine.state as DrawShot : null;
        return state != null && state.FullyCharged ? Plugin.ChargedIcon : base.GetCurrentIcon(skill);
    }
}

public static class FullChargeFlash {
    private static Material material;

    /// <summary>
    /// Returns without effect if the body has no CharacterModel. The tinted material copy is static
    /// and made once.
    /// </summary>
    public static void Play(CharacterBody body) {
        if (!body || !body.modelLocator || !body.modelLocator.modelTransform) return;
        var model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
        if (!model) return;
        if (!material) {
            var bright = Addressables.LoadAssetAsync<Material>(
                "RoR2/Base/Huntress/matHuntressFlashBright.mat").WaitForCompletion();
            material = new Material(bright);
            material.name = "HU_FullChargeFlash";
            if (material.HasProperty("_TintColor"))
                material.SetColor("_TintColor", new Color(0.3f, 1.3f, 1.5f, 1f));
        }
        var overlay = TemporaryOverlayManager.AddOverlay(body.gameObject);
        overlay.originalMaterial = material;
        // A 0.25 s overlay whose alpha eases from 1 to 0 over its whole life: the curve is read by
        // the fraction of the duration used. The component is removed when it ends.
        overlay.duration = 0.25f;
        overlay.animateShaderAlpha = true;
        overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
        overlay.destroyComponentOnEnd = true;
        overlay.AddToCharacterModel(model);
    }
}

/// <summary>
/// Hold-to-charge secondary. While the key is held, it freezes the bow clip and scrubs it to a draw
/// pose, slows walking and drives a ChargeVisual at the muzzle. On release it hands whether
/// drawDuration was reached to ReleaseShot.
/// </summary>
public sealed class DrawShot : EntityStates.BaseSkillState {
    private RoR2.CharacterMotor.WalkSpeedPenaltyModifier penalty;
    private ChargeVisual chargeVisual;
    private bool ready;
    private Animator bowAnimator;
    private float drawDuration;
    private int overrideLayer = -1, additiveLayer = -1;
    private float poseDuration;
    public bool FullyCharged { get { return ready; } }

    public float ChargeProgress {
        // The 0.001 floor keeps the division finite when drawDuration is zero.
        get { return Mathf.Clamp01(fixedAge / Mathf.Max(0.001f, drawDuration)); }
    }

    public override void OnEnter() {
        base.OnEnter();
        StartAimMode(2.0f, false);
        characterBody.isSprinting = false;
        drawDuration = Plugin.GetChargeDuration(attackSpeedStat);
        // The pose settles within 0.35 s / attack speed, never longer than the draw. At attack
        // speed 2 with a 1 s draw, that is 0.175 s.
        poseDuration = Mathf.Min(0.35f / Mathf.Max(0.01f, attackSpeedStat), drawDuration);
        // The penalty handle is kept so OnExit can remove exactly this modifier.
        if (characterMotor) penalty = characterMotor.AddWalkSpeedPenalty(Plugin.Slow.Value);
        bowAnimator = GetModelAnimator();
        if (bowAnimator) {
            overrideLayer = bowAnimator.GetLayerIndex("Gesture, Override");
            additiveLayer = bowAnimator.GetLayerIndex("Gesture, Additive");
            // A playback rate of 0 freezes the clip so SetDrawPose can place it by normalized
            // time. OnExit sets the rate back to 1.
            bowAnimator.SetFloat("FireSeekingShot.playbackRate", 0f);
            SetDrawPose(0f);
        }
        var muzzle = FindModelChild("Muzzle");
        if (muzzle) {
            var flair = new GameObject("HU_ChargeEnergy");
            flair.transform.SetParent(muzzle, false);
            chargeVisual = flair.AddComponent<ChargeVisual>();
            chargeVisual.SetProgress(0f);
        }
    }

    /// <summary>
    /// Jumps both gesture layers to the given normalized time. A layer index of -1 means the layer
    /// is missing and it is skipped.
    /// </summary>
    private void SetDrawPose(float progress) {
        if (!bowAnimator) return;
        if (overrideLayer >= 0) bowAnimator.Play("FireSeekingShot", overrideLayer, progress);
        if (additiveLayer >= 0) bowAnimator.Play("FireSeekingShot", additiveLayer, progress);
    }

    public override void Update() {
        base.Update();
        // Scrubs the clip from 0 to 0.4 over poseDuration, then holds. ReleaseShot starts the same
        // clip at 0.4, so the release continues from this pose.
        SetDrawPose(0.4f * Mathf.Clamp01(age / poseDuration));
        if (chargeVisual) {
            chargeVisual.transform.rotation = Util.QuaternionSafeLookRotation(GetAimRay().direction);
            chargeVisual.SetProgress(Mathf.Clamp01(fixedAge / drawDuration));
        }
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        characterBody.isSprinting = false;
        StartAimMode(0.5f, false);
        // ready latches once, so the flash and the sound play only the first fixed step that
        // reaches drawDuration.
        if (!ready && fixedAge >= drawDuration) {
            ready = true;
            FullChargeFlash.Play(characterBody);
            Util.PlaySound("Play_huntress_m2_throw", gameObject);
        }
        // Only the authority ends the state. ReleaseShot serializes charged, so other peers fire
        // with the same choice.
        if (isAuthority && !IsKeyDownAuthority())
            outer.SetNextState(new ReleaseShot { charged = ready });
    }

    public override void OnExit() {
        if (bowAnimator) {
            bowAnimator.SetFloat("FireSeekingShot.playbackRate", 1f);
            // Resets both layers to BufferEmpty so the frozen draw pose does not linger.
            if (overrideLayer >= 0) bowAnimator.Play("BufferEmpty", overrideLayer, 0f);
            if (additiveLayer >= 0) bowAnimator.Play("BufferEmpty", additiveLayer, 0f);
        }
        if (characterMotor && penalty != null) characterMotor.RemoveWalkSpeedPenalty(penalty);
        if (chargeVisual) Destroy(chargeVisual.gameObject);
        base.OnExit();
    }

    public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
        return EntityStates.InterruptPriority.Pain;
    }
}

/// <summary>
/// Fires on entry and returns to main after 0.3 s / attack speed. charged picks between one heavy
/// shot and a five-projectile fan.
/// </summary>
public sealed class ReleaseShot : EntityStates.BaseSkillState {
    public bool charged;

    /// <summary>
    /// charged is written after the base data, in the same order OnDeserialize reads it.
    /// </summary>
    public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer) {
        base.OnSerialize(writer);
        writer.Write(charged);
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader) {
        base.OnDeserialize(reader);
        charged = reader.ReadBoolean();
    }

    public override void OnEnter() {
        base.OnEnter();
        characterBody.isSprinting = false;
        StartAimMode(2f, false);
        // PlayAnimation sets the rate, then the direct Play calls jump to 0.4 normalized time to
        // match the pose DrawShot held.
        PlayAnimation("Gesture, Override", "FireSeekingShot", "FireSeekingShot.playbackRate", 0.3f / attackSpeedStat, 0f);
        PlayAnimation("Gesture, Additive", "FireSeekingShot", "FireSeekingShot.playbackRate", 0.3f / attackSpeedStat, 0f);
        var animator = GetModelAnimator();
        if (animator) {
            int overrideLayer = animator.GetLayerIndex("Gesture, Override");
            if (overrideLayer >= 0) animator.Play("FireSeekingShot", overrideLayer, 0.4f);
            int additiveLayer = animator.GetLayerIndex("Gesture, Additive");
            if (additiveLayer >= 0) animator.Play("FireSeekingShot", additiveLayer, 0.4f);
        }
        Util.PlaySound("Play_huntress_m1_shoot", gameObject);
        if (isAuthority) {
            Ray aim = Plugin.Aim(gameObject, GetAimRay());
            // A charged release fires one 5× shot. Otherwise five 2× projectiles fan out, each
            // with its own crit roll.
            if (charged) {
                Plugin.Fire(this, gameObject, aim, aim.direction,
                    damageStat * 5f, RollCrit(), Plugin.Speed.Value, false);
            } else {
                var rotation = Util.QuaternionSafeLookRotation(aim.direction);
                for (int i = 0; i < 5; ++i) {
                    // For i = 0..4 the yaw is -Cone, -Cone/2, 0, Cone/2, Cone. Cone 20 gives -20,
                    // -10, 0, 10, 20 degrees, so the fan spans 2 × Cone.
                    float yaw = (i - 2) * Plugin.Cone.Value * 0.5f;
                    // The yaw is applied inside the aim's rotation, so the fan spreads sideways
                    // relative to where the player aims.
                    Vector3 direction = rotation * (Quaternion.Euler(0f, yaw, 0f) * Vector3.forward);
                    Plugin.Fire(this, gameObject, aim, direction, damageStat * 2f, RollCrit(), Plugin.Speed.Value, true);
                }
            }
        }
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        characterBody.isSprinting = false;
        if (isAuthority && fixedAge >= 0.3f / attackSpeedStat) outer.SetNextStateToMain();
    }

    public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
        return EntityStates.InterruptPriority.Skill;
    }
}

/// <summary>
/// Sliding 10 s window of hit times. Pruning looks only at the front of the queue, so it relies on
/// times being added in non-decreasing order.
/// </summary>
public sealed class CriticalHitWindow {
    private readonly Queue<float> hits = new Queue<float>();
    public bool Add(float time) {
        while (hits.Count > 0 && time - hits.Peek() > 10f) hits.Dequeue();
        hits.Enqueue(time);
        // Twenty hits at 0, 0.5 … 9.5 s return true on the last one, since 9.5 − 0 ≤ 10 and the
        // count reaches 20.
        return hits.Count >= 20;
    }
    public void Clear() { hits.Clear(); }
}

/// <summary>
/// Start arms a fresh attempt. Fail and RecordBossHit are ignored unless an attempt is active.
/// </summary>
public sealed class ApexAttempt {
    public bool Active { get; private set; }
    public bool Failed { get; private set; }
    public bool HitBoss { get; private set; }

    public void Start() { Active = true; Failed = false; HitBoss = false; }
    public void Fail() { if (Active) Failed = true; }
    public void RecordBossHit() { if (Active) HitBoss = true; }
    /// <summary>
    /// Succeeds only if active, not failed, a boss was hit and the caller confirms the same living
    /// Huntress. It always deactivates but keeps Failed and HitBoss until the next Start or Cancel.
    /// </summary>
    public bool Finish(bool sameLivingHuntress) {
        bool success = Active && !Failed && HitBoss && sameLivingHuntress;
        Active = false;
        return success;
    }
    /// <summary>
    /// Unlike Finish, also resets Failed and HitBoss.
    /// </summary>
    public void Cancel() { Active = false; Failed = false; HitBoss = false; }
}
}
