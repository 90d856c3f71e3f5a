// The start: plays the host's part. As BepInEx it loads the plugin; as the game's character screen it
// then prints Huntress's loadout in the language given (de or en, default en).
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;

string language = args.Length > 0 ? args[0] : "en";
Chainloader.LoadPlugin(Assembly.Load("HuntressUnbound"));
var user = LocalUser.SignIn();
var skills = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/HuntressBody").GetComponent<SkillLocator>();
foreach (var (slot, skill) in new[] { ("Primary", skills.primary), ("Secondary", skills.secondary), ("Utility", skills.utility), ("Special", skills.special) })
{
    Console.WriteLine(slot + ":");
    foreach (var variant in skill.skillFamily.variants)
    {
        bool locked = variant.unlockableDef && !user.HasUnlockable(variant.unlockableDef);
        Console.WriteLine("  " + Language.GetString(variant.skillDef.skillNameToken, language) + (locked ? " [locked]" : ""));
        Console.WriteLine("    " + Language.GetString(variant.skillDef.skillDescriptionToken, language).Replace("\n", "\n    "));
    }
}
