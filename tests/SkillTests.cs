/*
 * Drives the custom Huntress skills on a spawned body frame by frame: it presses and releases
 * skills, captures the projectiles they fire, and checks weapon-state changes, charge flashes,
 * sounds and icons. Plugin.Aim is tested on its own with set-up colliders and a camera rig.
 * Durations in seconds go through Game.Frames and are then advanced with Host.RunFrames. xUnit
 * disposes each test's instance after the test runs, so Game.Clear removes what that test spawned
 * before the next one starts.
 */
using System;
using System.Linq;
using HuntressUnbound;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace HuntressUnbound.Tests
{
    public class SkillTests : IDisposable
    {
        public void Dispose() => Game.Clear();
        /// <summary>
        /// Single throws unless the body has exactly one machine named "Weapon".
        /// </summary>
        static EntityStateMachine Weapon(CharacterBody body) => body.GetComponents<EntityStateMachine>().Single(m => m.customName == "Weapon");
        /// <summary>
        /// Yaw in degrees, where 0 is straight along +Z and positive values turn toward +X; for
        /// example, the direction (1, 0, 1) gives 45.
        /// </summary>
        static float Yaw(Vector3 direction) => MathF.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        static Vector3 Forward(Quaternion rotation) => rotation * Vector3.forward;
        /// <summary>
        /// The muzzle position expected on a spawned body; shots and Aim start here, not at the
        /// origin of the aim ray.
        /// </summary>
        static readonly Vector3 Muzzle = new Vector3(.3f, 1.4f, .6f);

        [Fact]
        public void True_shot_fires_one_arrow_from_the_muzzle_to_the_crosshair_hit()
        {
            var body = Game.Spawn(crit: 100f);
            Game.Equip(body.skillLocator.primary, "HU_PRIMARY");
            // The sphere has radius 1 and its centre at z 20, so its near surface is at z 19,
            // which is the point the arrow must head for.
            Game.Sphere(new Vector3(0f, 1.5f, 20f), 1f, LayerIndex.entityPrecise);
            body.aimRay = new Ray(new Vector3(0f, 1.5f, 0f), Vector3.forward);
            var shot = Assert.Single(Game.Fired(() => Game.Press(body.skillLocator.primary)));
            Game.Release(body.skillLocator.primary);
            Assert.Same(Plugin.Arrow, shot.projectilePrefab);
            Assert.Equal(0f, Vector3.Distance(Muzzle, shot.position), 3);
            Assert.True(Vector3.Angle((new Vector3(0f, 1.5f, 19f) - Muzzle).normalized, Forward(shot.rotation)) < .1f);
            // Damage is 18, the shot always crits because crit chance is 100, and the speed
            // override is 180.
            Assert.Equal((18f, true, 180f), (shot.damage, shot.crit, shot.speedOverride));
            Assert.Equal((DamageType.Generic, DamageSource.Primary), (shot.damageTypeOverride.Value.damageType, shot.damageTypeOverride.Value.damageSource));
            // The body stays in PrecisionShot until three frames before the primary interval ends
            // and is back in Idle by the end of it.
            Host.RunFrames(Game.Frames(Plugin.PrimaryInterval.Value) - 3);
            Assert.IsType<PrecisionShot>(Weapon(body).state);
            Host.RunFrames(3);
            Assert.IsType<EntityStates.Idle>(Weapon(body).state);
        }

        [Fact]
        public void Salvo_released_early_fires_a_five_arrow_fan()
        {
            var body = Game.Spawn();
            var secondary = body.skillLocator.secondary;
            Game.Equip(secondary, "HU_SECONDARY");
            // The ray's x and y match the muzzle, so the middle arrow of the fan has a yaw of
            // exactly 0.
            body.aimRay = new Ray(new Vector3(.3f, 1.4f, 0f), Vector3.forward);
            // Five frames is far short of full charge, so the body is still drawing and is slowed
            // by the configured amount.
            Game.Press(secondary, 5);
            Assert.IsType<DrawShot>(Weapon(body).state);
            Assert.Equal(Plugin.Slow.Value, body.characterMotor.walkSpeedPenaltyCoefficient);
            var shots = Game.Fired(() => Game.Release(secondary));
            Assert.Equal(5, shots.Count);
            Assert.All(shots, s => Assert.Equal((Plugin.Volley, 24f, DamageType.Generic, DamageSource.Secondary),
                (s.projectilePrefab, s.damage, s.damageTypeOverride.Value.damageType, s.damageTypeOverride.Value.damageSource)));
            float cone = Plugin.Cone.Value;
            // The arrows are spread evenly across plus and minus Cone, in order; with a Cone of 10
            // the yaws are -10, -5, 0, 5 and 10.
            Assert.Equal(new[] { -cone, -cone / 2, 0f, cone / 2, cone }, shots.Select(s => MathF.Round(Yaw(Forward(s.rotation)), 3)));
            // Releasing the shot removes the slow.
            Assert.Empty(body.characterMotor.walkSpeedPenalties);
        }

        [Fact]
        public void Salvo_held_to_full_charge_flashes_once_and_fires_one_stunning_arrow()
        {
            var body = Game.Spawn();
            var secondary = body.skillLocator.secondary;
            Game.Equip(secondary, "HU_SECONDARY");
            var model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            int Flashes() => model.temporaryOverlays.Count(o => o.originalMaterial.name == "HU_FullChargeFlash");
            int Sounds() => SoundLog.played.Count(p => p.sound == "Play_huntress_m2_throw" && p.source == body.gameObject);
            // The skill is held until two frames before full charge at the current attack speed,
            // so there is no flash or sound yet and the normal icon still shows.
            Game.Press(secondary, Game.Frames(Plugin.GetChargeDuration(body.attackSpeed)) - 2);
            Assert.Equal((0, 0), (Flashes(), Sounds()));
            Assert.Same(Plugin.SecondaryIcon, secondary.skillDef.GetCurrentIcon(secondary));
            // Four more frames cross the threshold, which brings exactly one flash and one throw
            // sound and switches to the charged icon.
            Host.RunFrames(4);
            Assert.Equal((1, 1), (Flashes(), Sounds()));
            Assert.Same(Plugin.ChargedIcon, secondary.skillDef.GetCurrentIcon(secondary));
            var flash = model.temporaryOverlays.Single(o => o.originalMaterial.name == "HU_FullChargeFlash");
            Host.RunFrames(Game.Frames(.125f) - 2);
            // About 0.125 seconds in, the flash is partly faded.
            Assert.InRange(flash.alpha, .2f, .8f);
            Host.RunFrames(30);
            // After 30 more frames the overlay has gone, and further holding does not repeat the
            // sound.
            Assert.Equal((0, 1), (Flashes(), Sounds()));
            var charge = Assert.Single(body.GetComponentsInChildren<ChargeVisual>());
            Assert.Equal("Muzzle", charge.transform.parent.gameObject.name);
            Assert.Equal(1, charge.FullFlashCount);
            var shot = Assert.Single(Game.Fired(() => Game.Release(secondary)));
            Assert.Equal((Plugin.Arrow, 60f, DamageType.Stun1s), (shot.projectilePrefab, shot.damage, shot.damageTypeOverride.Value.damageType));
            // Unity's bool conversion is false for a destroyed object, so releasing the shot
            // destroys the charge visual.
            Assert.False(charge);
            var writer = new NetworkWriter();
            new ReleaseShot { charged = true }.OnSerialize(writer);
            var read = new ReleaseShot();
            // The charged flag must survive a serialize and deserialize round trip.
            read.OnDeserialize(new NetworkReader(writer.ToArray()));
            Assert.True(read.charged);
        }

        [Fact]
        public void Aim_rules()
        {
            var body = Game.Spawn();
            // This hurtbox belongs to the shooter's own health component, so Aim passes through
            // it.
            var other = Game.Make("Decoy", new Vector3(0f, 1.5f, 6f)); other.layer = LayerIndex.entityPrecise.intVal;
            other.AddComponent<SphereCollider>();
            other.AddComponent<HurtBox>().healthComponent = body.healthComponent;
            Game.Sphere(new Vector3(0f, 1.5f, 30f), 1f, LayerIndex.world);
            Game.Sphere(new Vector3(0f, 1.5f, 10f), 1f, LayerIndex.entityPrecise);
            // This sphere lies between the ray origin at z -3 and the muzzle, and the one below is
            // parented to the body, so Aim ignores both. The world sphere at z 30 is further away
            // than the enemy sphere at z 10, so the expected hit is the enemy sphere's near
            // surface at z 9.
            Game.Sphere(new Vector3(0f, 1.5f, -1.5f), .3f, LayerIndex.world);
            Game.Sphere(new Vector3(0f, 1.5f, 3f), .5f, LayerIndex.world).transform.SetParent(body.transform, true);
            var aim = Plugin.Aim(body.gameObject, new Ray(new Vector3(0f, 1.5f, -3f), Vector3.forward));
            Assert.Equal(Muzzle, aim.origin);
            Assert.True(Vector3.Angle(new Vector3(0f, 1.5f, 9f) - Muzzle, aim.direction) < .1f);

            // Once a camera rig targets the body, Aim follows the scene camera's forward ray
            // instead of the given ray. The camera's ray from (6, 1.5, 0) runs through the centre
            // of the sphere at (0, 1.5, 20), about 20.88 away, so the hit lies about 19.88 along
            // that ray.
            var camera = Game.Make("Camera", new Vector3(6f, 1.5f, 0f)).AddComponent<Camera>();
            camera.transform.rotation = Quaternion.LookRotation(new Vector3(-6f, 0f, 20f));
            var rig = Game.Make("Rig").AddComponent<CameraRigController>();
            rig.target = body.gameObject; rig.sceneCam = camera;
            Game.Sphere(new Vector3(0f, 1.5f, 20f), 1f, LayerIndex.entityPrecise);
            var point = new Vector3(6f, 1.5f, 0f) + new Vector3(-6f, 0f, 20f).normalized * (new Vector3(-6f, 0f, 20f).magnitude - 1f);
            aim = Plugin.Aim(body.gameObject, new Ray(new Vector3(0f, 1.5f, -3f), Vector3.forward));
            Assert.True(Vector3.Angle(point - Muzzle, aim.direction) < .1f);

            // Charge duration is ChargeTime divided by attack speed, and an attack speed of 0 is
            // treated as 0.01; with a ChargeTime of 10 this gives 1000 and 5.
            Assert.Equal(Plugin.ChargeTime.Value / .01f, Plugin.GetChargeDuration(0f));
            Assert.Equal(Plugin.ChargeTime.Value / 2f, Plugin.GetChargeDuration(2f));
        }
    }
}
