/*
 * Checks that destroying the plugin's GameObject removes its handlers from the HUD and damage
 * events, after which the LastChoice buff leaves attack speed unchanged.
 */
using System;
using System.Linq;
using HuntressUnbound;
using RoR2;
using RoR2.UI;
using Xunit;

namespace HuntressUnbound.Tests
{
    [Collection("Unload")]
    public class UnloadTests
    {
        [Fact]
        public void Destroying_the_plugin_detaches_it_from_the_game_events()
        {
            // A null delegate means the event has no subscribers at all.
            bool Attached(Delegate handlers) => handlers != null && handlers.GetInvocationList().Any(h => h.Method.DeclaringType == typeof(Plugin));
            Assert.True(Attached(HUD.onHudTargetChangedGlobal) && Attached(GlobalEventManager.onServerDamageDealt));
            UnityEngine.Object.Destroy(Game.Plugin.gameObject);
            Assert.False(Attached(HUD.onHudTargetChangedGlobal) || Attached(GlobalEventManager.onServerDamageDealt));
            var body = Game.Spawn();
            body.AddTimedBuff(Plugin.LastChoiceBuff, 5f);
            Assert.Equal(1f, body.attackSpeed);
        }
    }
}
