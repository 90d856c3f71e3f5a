/*
 * Maps German UI strings to English and registers both with R2API's LanguageAPI. Add is the entry
 * point: it stores the German text under the "de" language, then stores the result of English
 * under the same token with no language argument. English first looks up the whole German string
 * in a fixed table. If that fails, it picks an English template by token and fills its numbered
 * slots with the numbers found in the German text, in the order they appear. If neither path gives
 * a result, the German string comes back unchanged, so the English entry for that token shows
 * German.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using R2API;

namespace HuntressUnbound
{
    /// <summary>
    /// Original English for the UI's exact German strings. Bare German falls through unchanged.
    /// </summary>
    public static class HuntressLocale
    {
        /// <summary>
        /// Keys are complete German strings matched with the dictionary's default comparer, which
        /// is case-sensitive and ordinal. Newlines, style tags, the "…" character and every number
        /// are part of the key. If a German string passed to Add differs by even one character, the
        /// lookup misses and English falls through to the template path or returns German. Because
        /// the initializer uses indexer syntax, a repeated key overwrites the earlier value instead
        /// of throwing. The last entry with a given key wins.
        /// </summary>
        private static readonly Dictionary<string, string> Text = new Dictionary<string, string>
        {
/* Skill names */
["Zwillingsbolzen"]="Twin Bolts", ["Durchbohren"]="Pierce", ["Pfeilsturm"]="Arrow Storm",
["Salve"]="Salvo", ["Rückzug"]="Disengage", ["Abtauchen"]="Vanish", ["Jägerhaken"]="Hunter's Hook",
["Gleiten"]="Glide", ["Flammengrab"]="Flame Grave", ["Schattenrückruf"]="Shadow Recall",
["Wilde Jagd"]="Wild Hunt",

/* ---- Zero descriptions and utility lore ---- */
["Schieße abwechselnd mit beiden Handarmbrüsten. Jeder frei gezielte Bolzen verursacht <style=cIsDamage>70 % Schaden</style>. Grundintervall 0,2 Sekunden, skaliert mit Angriffstempo.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>."] =
"Fire both hand crossbows in turn. Each freely aimed bolt deals <style=cIsDamage>70% damage</style>. Base interval 0.2 seconds, scales with attack speed.\n\nProc coefficient: <style=cIsDamage>1.0</style>.",
["Direkte Bolzentreffer hinterlassen bis zu <style=cIsUtility>10 Bolzenschatten pro Gegner für 15 Sekunden</style>. R zieht alle Schatten zu dir zurück. Jeder Rückflug trifft durchquerte Gegner einmal für <style=cIsDamage>150 % Schaden</style>; Wände stoppen ihn. Positioniere dich neu, um die Rückflugbahnen auszurichten.\n\nProc-Koeffizient: <style=cIsDamage>0,5 pro Rückflug</style>. Kritische Ursprungstreffer erzeugen kritische Rückflüge. Heilt dich um <style=cIsHealing>10 % des tatsächlich verursachten Rückrufschadens</style>. Benötigt mindestens einen Bolzenschatten."] =
"Direct bolt hits leave up to <style=cIsUtility>10 bolt shadows per enemy for 15 seconds</style>. R pulls every shadow back to you. Each return flight hits every enemy it passes once for <style=cIsDamage>150% damage</style>; walls stop it. Reposition to line up the return paths.\n\nProc coefficient: <style=cIsDamage>0.5 per return</style>. Critical origin hits create critical returns. Heals you for <style=cIsHealing>10% of the recall damage actually dealt</style>. Needs at least one bolt shadow.",
["Direkte Primärtreffer geben für <style=cIsUtility>3 Sekunden</style> einen Stapel Übermut, bis zu <style=cIsUtility>5 Stapel</style>. Jeder Stapel erhöht deinen verursachten und erlittenen Schaden um <style=cIsDamage>4 %</style>. Weitere direkte Primärtreffer erneuern die Dauer aller Stapel. Blutung und Item-Procs geben keine Stapel."] =
"Direct primary hits grant a stack of Hubris for <style=cIsUtility>3 seconds</style>, up to <style=cIsUtility>5 stacks</style>. Each stack increases the damage you deal and take by <style=cIsDamage>4%</style>. Further direct primary hits refresh all stacks. Bleed and item procs grant no stacks.",
["Übermut"]="Hubris",
["Zíro jagt mit zwei Handarmbrüsten und frei gezielten Bolzen.\n\n<style=cIsUtility>Rückzug</style> eröffnet mit einem Rückwärtssprung einen neuen Angriffswinkel und betäubt Gegner am Absprungort. Schalte Tarnung und Jägerhaken als alternative Bewegung frei. Direkte Primärtreffer stapeln Übermut: mehr verursachter Schaden, aber auch mehr erlittener Schaden.\n\n<style=cIsDamage>Durchbohren</style> durchschlägt Gegner mit beiden Waffen und verursacht Blutung. <style=cIsDamage>Flammengrab</style> lässt die Bolzenschatten in Gegnern in Flammen aufgehen.\n\nSchalte <style=cIsDamage>Pfeilsturm</style>, <style=cIsDamage>Schattenrückruf</style> und <style=cIsDamage>Wilde Jagd</style> als alternative Fähigkeiten frei."] =
"Zíro hunts with two hand crossbows and freely aimed bolts.\n\n<style=cIsUtility>Disengage</style> opens a new angle with a back leap and stuns enemies where you jumped off. Unlock Vanish and Hunter's Hook as alternative movement. Direct primary hits stack Hubris: more damage dealt, but also more damage taken.\n\n<style=cIsDamage>Pierce</style> punches through enemies with both weapons and causes bleed. <style=cIsDamage>Flame Grave</style> sets the bolt shadows inside enemies ablaze.\n\nUnlock <style=cIsDamage>Arrow Storm</style>, <style=cIsDamage>Shadow Recall</style> and <style=cIsDamage>Wild Hunt</style> as alternative skills.",
["Der verhüllte Jäger"]="The Veiled Hunter",
["…und so verschwand er, ehe sein Name fiel."]="...and so he vanished before his name was spoken.",
["…und seine Spur verlor sich im Schatten."]="...and his trail faded into the shadows.",

/* ---- Zero lore skins ---- */
["Nachtjäger"]="Night Hunter", ["Tiefsee"]="Deep Sea", ["Waldläufer"]="Ranger",
["Wüstenfuchs"]="Desert Fox", ["Aschenjäger"]="Ash Hunter", ["Seraph"]="Seraph",
["Der Mantel trägt die Spuren vieler Jagden. Unter der Kapuze wartet kein Versprechen, nur Geduld. Zwei Armbrüste, gespannte Sehnen und ein Name, den niemand laut ausspricht: Zíro."] =
"The cloak bears the marks of many hunts. Under the hood waits no promise, only patience. Two crossbows, drawn strings and a name no one says out loud: Zíro.",

/* ---- Zero challenges ---- */
["Töte mit einem beliebigen Überlebenden Mithrix auf Albtraum mit maximalem Karma."] =
"Kill Mithrix on Nightmare with maximum Karma, as any survivor.",
["Zíro: Luftjagd"]="Zíro: Sky Hunt",
["Reiße als Zíro mit einem einzigen Flammengrab oder Schattenrückruf 100 Bolzenschatten gleichzeitig aus Gegnern."] =
"As Zíro, tear 100 bolt shadows out of enemies at once with a single Flame Grave or Shadow Recall.",
["Zíro: Jagdrausch"]="Zíro: Hunting Frenzy",
["Lande als Zíro innerhalb von 10 Sekunden 20 kritische Treffer mit deinen eigenen Fähigkeiten. Einzelne Bolzen zählen; Item-Procs und Schaden über Zeit zählen nicht."] =
"As Zíro, land 20 critical hits with your own skills within 10 seconds. Single bolts count; item procs and damage over time don't.",
["Zíro: Keine zweite Chance"]="Zíro: No Second Chance",
["Besiege als Zíro die Teleporterboss-Gruppe, ohne vom Aktivieren des Teleporters bis zum Boss-Sieg Schaden zu nehmen. Verwende nur Zwillingsbolzen als Schadensfähigkeit und triff damit mindestens einen Teleporterboss. Abtauchen, Jägerhaken und passive Items sind erlaubt; Rückzug, andere Schadensfähigkeiten und offensiver Ausrüstungsschaden machen den Versuch ungültig."] =
"As Zíro, defeat the teleporter boss group without taking damage from activating the teleporter until the bosses fall. Use only Twin Bolts as your damage skill and hit at least one teleporter boss with it. Vanish, Hunter's Hook and passive items are allowed; Disengage, other damage skills and offensive equipment damage void the attempt.",
["Zíro: Aus dem Schatten"]="Zíro: Out of the Shadows",
["Triff als Zíro einen einzelnen Gegner innerhalb von 3 Sekunden mit 40 Bolzen. Item-Procs, Schaden über Zeit und Bolzenschatten zählen nicht."] =
"As Zíro, hit a single enemy with 40 bolts within 3 seconds. Item procs, damage over time and bolt shadows don't count.",
["Zíro: Gnadenstoß"]="Zíro: Coup de Grâce",
["Gib als Zíro in einem Run 5 Bossen den Todesstoß mit Flammengrab (Feuerstoß oder sein Brand), das mindestens 10 Bolzenschatten aus dem jeweiligen Boss gerissen hat."] =
"As Zíro, finish off 5 bosses in one run with a Flame Grave (burst or its burn) that tore at least 10 bolt shadows out of that boss.",
["Zíro: Taktischer Rückzug"]="Zíro: Tactical Retreat",
["Töte als Zíro 5 Gegner in einem einzigen Rückzug-Sprung, bevor du wieder landest."] =
"As Zíro, kill 5 enemies during a single Disengage leap, before you land.",
["Zíro: Wegbereiter"]="Zíro: Trailblazer",
["Lege als Zíro in einem Run insgesamt 100 km in der Luft zurück, ohne den Boden zu berühren. Jede Strecke zählt, solange du nicht stehst; Rückzug und Abtauchen zählen mit."] =
"As Zíro, travel a total of 100 km through the air in one run. Every stretch counts as long as you're not standing; Disengage and Vanish count too.",
["Zíro: Meisterschaft"]="Zíro: Mastery",
["Töte als Zíro Mithrix auf Albtraum."]="As Zíro, kill Mithrix on Nightmare.",
["Zíro: Seraph"]="Zíro: Seraph",
["Töte als Zíro Mithrix auf Albtraum mit 16 simulierten Spielern, maximalem Karma und ohne Artefakte."] =
"As Zíro, kill Mithrix on Nightmare with 16 simulated players, maximum Karma and no artifacts.",

/* ---- Synth skills ---- */
["Arkaner Impuls"]="Arcane Impulse", ["Klingenmeute"]="Blade Pack", ["Kreuzhieb"]="Cross Slash",
["Ansturm"]="Onslaught", ["Klingenhammer"]="Blade Hammer", ["Bannkreis"]="Binding Circle",
["Spiegelparade"]="Mirror Parry", ["Klingentausch"]="Blade Swap", ["Schwertsurfen"]="Sword Surfing",
["Arkanes Echo"]="Arcane Echo", ["Tausend Klingen"]="Thousand Blades",
["Klingengericht"]="Blade Judgement", ["Tarnfeld"]="Veil Field", ["Klingenwacht"]="Blade Ward",

/* ---- Synth descriptions ---- */
["Unbegrenzte violette Arkanbolzen: <style=cIsDamage>120 % Schaden</style>, Proc 1,0. Direkte Treffer geben <style=cIsUtility>Einklang</style> (bis 8 Stapel): je Stapel <style=cIsDamage>+3 % Angriffstempo</style> und <style=cIsUtility>+8 % Größe</style> für alle deine Fähigkeiten (bis +64 %). Nach 3 Sekunden ohne Treffer verfällt alle 0,5 Sekunden ein Stapel."] =
"Unlimited violet arcane bolts: <style=cIsDamage>120% damage</style>, proc 1.0. Direct hits grant <style=cIsUtility>Resonance</style> (up to 8 stacks): per stack <style=cIsDamage>+3% attack speed</style> and <style=cIsUtility>+8% size</style> for all your skills (up to +64%). After 3 seconds without a hit, one stack fades every 0.5 seconds.",
["Unbegrenzte violette Arkanbolzen mit Feuerball-Optik: <style=cIsDamage>120 % Schaden</style>, Proc 1,0. Kein Brennen. 0,6 Sekunden Wurfintervall vor Angriffstempo; keine Ladungen oder Nachladepause."] =
"Unlimited violet arcane bolts that look like fireballs: <style=cIsDamage>120% damage</style>, proc 1.0. No burn. 0.6 second throw interval before attack speed; no charges or reload.",
["Halten: Schicke eines deiner fünf Schwerter an den Zielort. Dort sucht es sich den nächsten Gegner im Umkreis von 18 Metern und schneidet immer wieder aus wechselnden Richtungen durch ihn hindurch: <style=cIsDamage>130 % Schaden pro Schnitt</style>, Proc 0,6. Es verfolgt fliehende Gegner, sucht sich nach einem Kill den nächsten und kehrt nach 6,5 Sekunden zurück. Jedes Schwert hat ab seiner Rückkehr eine eigene Abklingzeit von <style=cIsUtility>5 Sekunden</style>. Erzeugt keinen Einklang."] =
"Hold: send one of your five swords to the target spot. It picks the nearest enemy within 18 meters and cuts through it again and again from changing directions: <style=cIsDamage>130% damage per cut</style>, proc 0.6. It chases fleeing enemies, picks the next one after a kill and returns after 6.5 seconds. Each sword has its own <style=cIsUtility>5 second</style> cooldown once it returns. Builds no Resonance.",
["Die äußeren Schwerter schneiden immer abwechselnd vor dir: links nach rechts, rechts nach links, und so weiter. Jeder Hieb trifft alles im Bogen vor dir (5,5 m, wächst mit Einklang) für <style=cIsDamage>170 % Schaden</style>, jeder dritte für <style=cIsDamage>260 % Schaden</style> mit etwas mehr Reichweite. Treffer geben <style=cIsUtility>Schwung</style>: +10 % Angriffs- und Bewegungstempo für 2 Sekunden, bis zu 5 Stapel."] =
"The outer swords cut in front of you in turn: left to right, right to left, and so on. Each slash hits everything in the arc in front of you (5.5 m, grows with Resonance) for <style=cIsDamage>170% damage</style>, every third for <style=cIsDamage>260% damage</style> with a bit more reach. Hits grant <style=cIsUtility>Momentum</style>: +10% attack and movement speed for 2 seconds, up to 5 stacks.",
["Deine Schwerter schießen nacheinander in einem schmalen Fächer in Blickrichtung (bis 70 m). Jedes bleibt im ersten Gegner stecken, auch in der Luft, sonst im Boden oder in der Wand: <style=cIsDamage>100 % Schaden</style> beim Einschlag, nach 0,45 Sekunden explodiert es für <style=cIsDamage>220 % Schaden</style> im Umkreis von 3,5 m (wächst mit Einklang). 7 Sekunden Abklingzeit."] =
"Your swords shoot out one after another in a narrow fan where you look (up to 70 m). Each one sticks in the first enemy, even in the air, otherwise in the ground or a wall: <style=cIsDamage>100% damage</style> on impact, then after 0.45 seconds it explodes for <style=cIsDamage>220% damage</style> in a 3.5 m radius (grows with Resonance). 7 second cooldown.",
["Deine fünf Schwerter heben sich nacheinander über dich und schlagen abwechselnd links und rechts vor dir in den Boden, jedes ein Stück weiter vorne: je <style=cIsDamage>200 % Schaden</style> im Umkreis von 3 m (wächst mit Einklang). 6 Sekunden Abklingzeit."] =
"Your five swords rise above you one after another and slam into the ground in front of you, alternating left and right, each a little further ahead: <style=cIsDamage>200% damage</style> each in a 3 m radius (grows with Resonance). 6 second cooldown.",
["Wirf eine Arkankugel an den Zielort. Deine Schwerter kreisen 3 Sekunden um sie, ziehen Gegner im Umkreis von 6 m heran und schneiden sie (<style=cIsDamage>80 % alle 0,5 s</style>), dann bricht der Kreis auf: <style=cIsDamage>300 % Schaden</style>. 8 Sekunden Abklingzeit."] =
"Throw an arcane orb to the target spot. Your swords circle it for 3 seconds, pull in enemies within 6 m and cut them (<style=cIsDamage>80% every 0.5 s</style>), then the circle bursts: <style=cIsDamage>300% damage</style>. 8 second cooldown.",
["Kreuze für 0,4 Sekunden die beiden äußeren Schwerter vor dir. Wird ein Treffer geblockt, schlagen alle fünf Schwerter auf den Angreifer zurück: <style=cIsDamage>5 × 200 % Schaden</style>. Ohne Treffer schneidest du am Ende nach vorn (200 %). 5 Sekunden Abklingzeit."] =
"Cross the two outer swords in front of you for 0.4 seconds. If a hit is blocked, all five swords strike back at the attacker: <style=cIsDamage>5 × 200% damage</style>. Without a hit you cut forward at the end (200%). 5 second cooldown.",
["Wirf ein Schwert in Blickrichtung (bis 40 m). Es bleibt im ersten Gegner oder in der Wand stecken. Drücke innerhalb von 4 Sekunden erneut: Du tauschst den Platz mit ihm und schneidest alles im Umkreis von 5 m (<style=cIsDamage>300 % Schaden</style>). 6 Sekunden Abklingzeit ab dem Wurf."] =
"Throw a sword where you look (up to 40 m). It sticks in the first enemy or wall. Press again within 4 seconds: you swap places with it and cut everything within 5 m (<style=cIsDamage>300% damage</style>). 6 second cooldown from the throw.",
["Umschalten: Surfe auf einem Schwert knapp über dem Boden mit <style=cIsUtility>+70 % Bewegungstempo</style>. Das Schwert ist rutschig: Kurven brauchen Zeit, Tempo baut sich langsam auf und ohne Eingabe bremst es ab. Beim Surfen ist nur M1 nutzbar. Kontakt verursacht <style=cIsDamage>120 % Schaden</style>, Proc 0,2; dasselbe Ziel höchstens alle 0,5 Sekunden. <style=cIsUtility>Springen hält dich in der Luft</style>: Jeder Sprung gibt Flugzeit. Solange sie reicht, gleitest du und steigst mit gehaltenem Sprung (bis 7 m, mehr mit Extrasprüngen); danach fällst du bis zur Landung. Du bleibst verwundbar. Nach Absteigen 3 Sekunden Abklingzeit."] =
"Toggle: surf on a sword just above the ground with <style=cIsUtility>+70% movement speed</style>. The sword is slippery: turns take time, speed builds up slowly and it slows down without input. Only M1 can be used while surfing. Contact deals <style=cIsDamage>120% damage</style>, proc 0.2; the same target at most every 0.5 seconds. <style=cIsUtility>Jumping keeps you airborne</style>: every jump grants flight time. While it lasts you glide and rise by holding jump (up to 7 m, more with extra jumps); then you fall until you land. You stay vulnerable. 3 second cooldown after dismounting.",
["Hinterlasse an deiner Stelle für 4 Sekunden ein arkanes Echo und erhalte 2 Sekunden lang <style=cIsUtility>+60 % Bewegungstempo</style>. Das Echo wiederholt deine M1-Angriffe: Jeder Arkane Impuls und jeder Kreuzhieb kommt vom Echo noch einmal mit <style=cIsDamage>75 % Schaden</style>, auf dein Ziel gerichtet. Mehrere Echos können gleichzeitig stehen. 8 Sekunden Abklingzeit."] =
"Leave an arcane echo where you stand for 4 seconds and gain <style=cIsUtility>+60% movement speed</style> for 2 seconds. The echo repeats your M1 attacks: every Arcane Impulse and every Cross Slash comes again from the echo with <style=cIsDamage>75% damage</style>, aimed at your target. Several echoes can stand at once. 8 second cooldown.",
["Halten: Zielgebiet markieren. Loslassen: Ein riesiges Schwert kracht herab, vier Klingen schießen über Kreuz hinterher, dann bricht alles auf: <style=cIsDamage>1400 % Flächenschaden</style>, Proc 1,0, Radius 9,75 Meter, zieht leichte Gegner zur Mitte. Der Boden brennt danach 4 Sekunden violett (<style=cIsDamage>50 % alle 0,5 Sekunden</style>). 30 Sekunden Abklingzeit."] =
"Hold: mark the target area. Release: a giant sword crashes down, four blades shoot in crosswise after it, then everything bursts: <style=cIsDamage>1400% area damage</style>, proc 1.0, 9.75 meter radius, pulls light enemies to the center. The ground then burns violet for 4 seconds (<style=cIsDamage>50% every 0.5 seconds</style>). 30 second cooldown.",
["Halten: Zielgebiet markieren. Loslassen: Errichte für 10 Sekunden ein Tarnfeld mit 8 Metern Grundradius, vergrößert durch Einklang (bis +64 %). Verbündete darin sind unsichtbar. Angreifen deckt auf und verhindert für 1 Sekunde erneute Feldtarnung. Nach Verlassen hält die Tarnung 1,5 Sekunden nach. 30 Sekunden Abklingzeit."] =
"Hold: mark the target area. Release: raise a veil field for 10 seconds with an 8 meter base radius, enlarged by Resonance (up to +64%). Allies inside are invisible. Attacking reveals you and prevents field cloaking for 1 second. After leaving, the cloak lingers for 1.5 seconds. 30 second cooldown.",
["Eines deiner schwebenden Schwerter wacht über dich: Es <style=cIsUtility>fängt den nächsten direkten Treffer vollständig ab</style>. Danach braucht es <style=cIsUtility>10 Sekunden</style>, bis es wieder bereit ist. Schaden über Zeit wird nicht abgefangen."] =
"One of your floating swords watches over you: it <style=cIsUtility>fully blocks the next direct hit</style>. Then it needs <style=cIsUtility>10 seconds</style> to be ready again. Damage over time is not blocked.",

/* ---- Synth lore ---- */
["Synth führt fünf schwebende Schwerter und wirft violette Arkanbolzen.\n\nTreffer mit <style=cIsDamage>Arkaner Impuls</style> bauen Einklang auf und machen all ihre Fähigkeiten größer. Die <style=cIsUtility>Klingenmeute</style> schickt die Schwerter stattdessen selbst auf die Jagd.\n\n<style=cIsUtility>Klingenwacht</style> fängt alle 10 Sekunden einen Treffer ab, aber sie hält wenig aus: Bleib in Bewegung.\n\n<style=cIsDamage>Klingengericht</style> und <style=cIsDamage>Tausend Klingen</style> sind ihre großen Finisher."] =
"Synth wields five floating swords and throws violet arcane bolts.\n\nHits with <style=cIsDamage>Arcane Impulse</style> build Resonance and make all her skills bigger. <style=cIsUtility>Blade Pack</style> sends the swords out to hunt on their own instead.\n\n<style=cIsUtility>Blade Ward</style> blocks a hit every 10 seconds, but she can't take much: keep moving.\n\n<style=cIsDamage>Blade Judgement</style> and <style=cIsDamage>Thousand Blades</style> are her big finishers.",
["…und ihre Melodie klang zwischen den Sternen weiter."]="...and her melody kept ringing between the stars.",
["…und der letzte Ton verklang."]="...and the last note faded.",
["Vier Klingen schweben im Takt ihrer Hände."]="Blades float to the rhythm of her hands.",

/* ---- Synth lore skins ---- */
["Violetter Einklang"]="Violet Resonance", ["Nachbild"]="Afterimage", ["Klingensängerin"]="Blade Singer",
["Frostklinge"]="Frost Blade", ["Kirschblüte"]="Cherry Blossom", ["Smaragd"]="Emerald",
["Goldklinge"]="Gold Blade", ["Leerenwandlerin"]="Voidwalker",
["Die Klingensängerin"]="The Blade Singer",

/* ---- Synth challenges ---- */
["Synth: Einklang halten"]="Synth: Hold the Resonance",
["Lande als Synth in einem Run 200 direkte Primärtreffer bei vollem Einklang. Item-Procs und Nachbildungen zählen nicht."] =
"As Synth, land 200 direct primary hits at full Resonance in one run. Item procs and afterimages don't count.",
["Synth: Klingen in Bewegung"]="Synth: Blades in Motion",
["Besiege als Synth in einem Run 20 Gegner mit Klingenwirbel."]="As Synth, defeat 20 enemies with Blade Whirl in one run.",
["Synth: Platzwechsel"]="Synth: Change of Place",
["Töte als Synth in einem Run 30 Gegner mit Klingentausch."]="As Synth, kill 30 enemies with Blade Swap in one run.",
["Synth: Weitgereist"]="Synth: Well Traveled",
["Lege als Synth in einem einzigen Run 5 Kilometer zurück."]="As Synth, travel 5 kilometers in a single run.",
["Synth: Im Einklang"]="Synth: In Resonance",
["Lande als Synth in einem Run 200 direkte Treffer mit Arkaner Impuls bei vollem Einklang (8 Stapel)."] =
"As Synth, land 200 direct Arcane Impulse hits at full Resonance (8 stacks) in one run.",
["Synth: Bannbrecherin"]="Synth: Circle Breaker",
["Töte als Synth 4 Gegner gleichzeitig mit dem Aufbrechen eines Bannkreises."] =
"As Synth, kill 4 enemies at once with the burst of a Binding Circle.",
["Synth: Unberührbar"]="Synth: Untouchable",
["Lass als Synth die Klingenwacht 5-mal hintereinander einen Treffer abfangen, ohne dazwischen Schaden zu nehmen."] =
"As Synth, let Blade Ward block a hit 5 times in a row without taking damage in between.",
["Synth: Sternschnuppe"]="Synth: Shooting Star",
["Töte als Synth 5 Gegner mit einem einzigen Ansturm."]="As Synth, kill 5 enemies with a single Onslaught.",
["Synth: Schwerelos"]="Synth: Weightless",
["Bleibe als Synth 60 Sekunden am Stück in der Luft, ohne den Boden zu berühren."] =
"As Synth, stay in the air for 60 seconds straight without touching the ground.",
["Synth: Tausend Schnitte"]="Synth: A Thousand Cuts",
["Töte als Synth in einem Run 5 Bosse mit Tausend Klingen."]="As Synth, kill 5 bosses with Thousand Blades in one run.",
["Synth: Meisterschaft"]="Synth: Mastery",
["Töte als Synth Mithrix auf Albtraum."]="As Synth, kill Mithrix on Nightmare.",
["Synth: Aus der Leere"]="Synth: From the Void",
["Töte als Synth Mithrix auf Albtraum mit 16 simulierten Spielern, maximalem Karma und ohne Artefakte."] =
"As Synth, kill Mithrix on Nightmare with 16 simulated players, maximum Karma and no artifacts.",
["Synth: Aus dem Schatten"]="Synth: Out of the Shadows",
["Synth: Elitenjäger"]="Synth: Elite Hunter",
["Triff als Synth in einem Run 20-mal mit einem direkten Angriff aus Unsichtbarkeit. Pro Tarnphase zählt höchstens ein erfolgreicher Angriff; Item-Procs zählen nicht."] =
"As Synth, land 20 direct attacks from invisibility in one run. At most one successful attack counts per cloak; item procs don't count.",
["Synth: Taktischer Rückzug"]="Synth: Tactical Retreat",
["Synth: Wegbereiter"]="Synth: Trailblazer",
["Besiege als Synth in einem Run 15 Gegner innerhalb von 3 Sekunden, nachdem du sie mit Disengage getroffen hast."] =
"As Synth, defeat 15 enemies in one run within 3 seconds of hitting them with Disengage.",
["Töte als Synth in einem Run 10 Elitegegner."]="As Synth, kill 10 elite enemies in one run.",
["Schließe als Synth in einem Run 3 Teleporter-Events ab. Sei beim vollständigen Aufladen jeweils als Synth am Leben."] =
"As Synth, complete 3 teleporter events in one run. Be alive as Synth each time it fully charges.",
["Synth: Can't see me, can't hit me"]="Synth: Can't see me, can't hit me",
["Bleibe als Synth in einem normalen Run 5 Minuten am Stück ohne erlittenen Treffer. Angenommene Schadensereignisse gegen Leben, Schild oder Barriere setzen die Zeit zurück. Hub-Zeit und Pause zählen nicht."] =
"As Synth, go 5 minutes straight without being hit in a normal run. Any damage to health, shield or barrier resets the timer. Hub time and pauses don't count.",
["Wahrer Schuss"]="True Shot", ["Apex Instinkt"]="Apex Instinct",
["Verschieße einen präzisen Pfeil ohne Zielsuche für <style=cIsDamage>150% Schaden</style>. Kritische Pfeile fliegen schneller.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>"] =
"Fire a precise arrow without homing for <style=cIsDamage>150% damage</style>. Critical arrows fly faster.\n\nProc coefficient: <style=cIsDamage>1.0</style>",
["Kurz loslassen: <style=cIsDamage>5 × 200% Schaden</style> als horizontaler Fächer mit gleichen Abständen. Halten bis die Pfeilspitze blinkt: ein nicht durchbohrender Pfeil für <style=cIsDamage>500% Schaden</style>, der das erste Ziel <style=cIsUtility>1 Sekunde betäubt</style>. Volle Aufladung lässt Huntress einmal aufblitzen. Die Ladezeit skaliert mit Angriffstempo. Während des Ladens leicht verlangsamt.\n\nProc-Koeffizient: <style=cIsDamage>0,7 je Salvenpfeil</style> / <style=cIsDamage>1,0 aufgeladen</style>"] =
"Release quickly: <style=cIsDamage>5 × 200% damage</style> as an evenly spaced horizontal fan. Hold until the arrowhead flashes: one non-piercing arrow for <style=cIsDamage>500% damage</style> that <style=cIsUtility>stuns the first target for 1 second</style>. Huntress flashes once when fully charged. The charge time scales with attack speed. Slightly slowed while charging.\n\nProc coefficient: <style=cIsDamage>0.7 per salvo arrow</style> / <style=cIsDamage>1.0 charged</style>",
["Huntress: Jagdrausch"]="Huntress: Hunting Frenzy",
["Lande als Huntress innerhalb von 10 Sekunden 20 kritische Treffer mit deinen eigenen Fähigkeiten. Einzelne Pfeilhagel-Pfeile zählen; Item-Procs und Schaden über Zeit zählen nicht."] =
"As Huntress, land 20 critical hits with your own skills within 10 seconds. Single Arrow Rain arrows count; item procs and damage over time don't.",
["Huntress: Keine zweite Chance"]="Huntress: No Second Chance",
["Besiege als Huntress die Teleporterboss-Gruppe, ohne vom Aktivieren des Teleporters bis zum Boss-Sieg Schaden zu nehmen. Verwende nur Wahrer Schuss als Schadensfähigkeit und triff damit mindestens einen Teleporterboss. Blinken und passive Items sind erlaubt; andere Schadensfähigkeiten und offensiver Ausrüstungsschaden machen den Versuch ungültig."] =
"As Huntress, defeat the teleporter boss group without taking damage from activating the teleporter until the bosses fall. Use only True Shot as your damage skill and hit at least one teleporter boss with it. Blink and passive items are allowed; other damage skills and offensive equipment damage void the attempt.",

        };

        // English templates by token, filled with the German text's numbers in order.
        private static readonly Dictionary<string, string> Template = new Dictionary<string, string> {
["ZERO_SECONDARY_DESC"]="Fire both hand crossbows at once: <style=cIsDamage>{0} × {1}% damage</style>. Each bolt pierces every enemy in its path and causes <style=cIsDamage>bleed</style>. Each bolt can apply one bleed stack. Walls stop it.\n\nProc coefficient: <style=cIsDamage>{2} per bolt</style>.",
["ZERO_BOLT_DESC"]="Hold M2 for up to <style=cIsUtility>{0} seconds</style> to blanket a wide area in front of you with bolts. <style=cIsDamage>{1}% damage per bolt</style>; {2} bolts/second, scales with attack speed. Releasing ends the storm. The cooldown starts afterwards.\n\nProc coefficient: <style=cIsDamage>{3} per bolt</style>.",
["ZERO_DISENGAGE_DESC"]="Leap about <style=cIsUtility>{0} meters backwards</style> in a high arc. An explosion where you jumped off deals <style=cIsDamage>{2}% damage</style> within {1} meters and <style=cIsUtility>stuns for {3} second</style>.\n\nProc coefficient: <style=cIsDamage>{4}</style>.",
["ZERO_UTILITY_DESC"]="Dash <style=cIsUtility>{0} meters</style> in your movement direction (forward without input). The dash breaks a fall and prevents fall damage. Then <style=cIsUtility>invisible for {1} seconds</style> with <style=cIsUtility>+{2}% movement speed</style>. Attacking ends the cloak. The cooldown starts only when the cloak ends. After the cloak ends you gain <style=cIsDamage>+{4}% damage for {3} seconds</style>.",
["ZERO_HOOK_DESC"]="Hold Utility: shoot a hook up to <style=cIsUtility>{0} meters</style> into the terrain. The rope <style=cIsUtility>pulls you in steadily</style>, while you can keep swinging and steering. The hook lets go at the anchor by itself; releasing lets go earlier. Only sticks to terrain, never to enemies.",
["ZERO_GLIDE_DESC"]="Spread shadow wings and glide until you're back on the ground: you float like Artificer, fall at most {0} m/s and have full air control. Jumping (if you have jumps left) gives extra thrust where you look. Pressing again folds the wings. From the ground you hop up slightly when activating.",
["ZERO_HUNT_DESC"]="Direct bolt hits leave up to <style=cIsUtility>{0} bolt shadows per enemy for {1} seconds</style>, like Shadow Recall. R ignites all marked enemies in a <style=cIsDamage>fire burst</style>: <style=cIsDamage>{2}% damage + {3}% per bolt shadow</style>, then a <style=cIsDamage>burn</style> that grows stronger and longer with the bolt shadows. No healing. Needs at least one bolt shadow.\n\nProc coefficient: <style=cIsDamage>{4}</style>.",
["ZERO_SALVE_DESC"]="Draw both hand crossbows. Release quickly: <style=cIsDamage>{0} × {1}% damage</style> as a horizontal fan, alternating between both crossbows. Hold until the crossbows glow: one heavy bolt for <style=cIsDamage>{2}% damage</style> that <style=cIsUtility>stuns the first target for {3} second</style>. The charge time ({4} s) scales with attack speed. Slightly slowed while drawing.\n\nProc coefficient: <style=cIsDamage>{5} per fan bolt</style> / <style=cIsDamage>{6} charged</style>.",
["ZERO_APEX_DESC"]="For {0} seconds gain <style=cIsDamage>+{1}% attack speed</style>, <style=cIsUtility>+{2}% movement speed</style> and <style=cIsDamage>+{3} percentage points crit damage</style> ({4}% → {5}%). Every critical hit reduces the cooldown by <style=cIsUtility>{6} seconds</style>, even outside the buff; crits during the buff count towards the following cooldown.\n\nBase cooldown: {7} seconds after the buff ends.",
["SYNTH_DOMAIN_DESC"]="Fold your hands in prayer and let cuts fly through the air for {0} seconds within <style=cIsUtility>{1} meters</style>. You can't move, jump or use other skills meanwhile, only look around. Your swords whirl around you, and <style=cIsDamage>every enemy in range is cut every {2} seconds for {3}% damage</style> (proc {4}). Afterwards you're free again.",
["HU_SPECIAL_DESC"]="For {0} seconds gain <style=cIsDamage>+{1}% attack speed</style>, <style=cIsUtility>+{2}% movement speed</style> and <style=cIsDamage>+{3} percentage points crit damage</style> (by default {4}% → {5}%). Every critical hit reduces the cooldown by <style=cIsUtility>{6} seconds</style>, even outside the buff. Crits during the buff count towards the following cooldown.\n\nBase cooldown: {7} seconds after the buff ends."};

        /// <summary>
        /// Matches an integer or a decimal whose separator is a point or a comma, for example "70",
        /// "0,2" or "9,75". The lookbehind rejects a digit directly after an ASCII letter, so a key
        /// name such as "M1" or "M2" in a description gives no match and doesn't take a template
        /// slot. A percent sign, space or tag after the number is not part of the match. "70 %" and
        /// "150%" both yield just "70" or "150".
        /// </summary>
        private static readonly Regex Number = new Regex(@"(?<![A-Za-z])\d+(?:[.,]\d+)?");

        /// <summary>
        /// Returns the English text for a German string, or the German string itself when no
        /// translation applies. A null german returns null and skips both lookups. A null token
        /// only disables the template path. The exact table always wins over templates. A German
        /// string present in Text is translated the same way whatever token it is registered under.
        /// Add calls this method, and its result becomes the string registered for the default
        /// language.
        /// </summary>
        public static string English(string token, string german) {
            // The exact match is tried first. Fixed strings such as names, lore and challenge
            // texts resolve here without any number parsing.
            if (german != null && Text.TryGetValue(german, out var exact)) return exact;
            // Template entries are looked up by token, not by German text, so a description whose
            // numbers were retuned still translates. The English sentence is rebuilt around
            // whatever numbers the German text now contains. Both token and german must be
            // non-null, because the token indexes Template and the German text supplies the
            // numbers.
            if (token != null && german != null && Template.TryGetValue(token, out var format)) {
                // Collects every number in the German text in reading order. Each match becomes
                // one argument, so the German text must mention each value exactly once and in the
                // order the template's slot indexes expect. Extra numbers, such as a stack count
                // written out in the German prose, shift every later argument.
                var found = Number.Matches(german); int slots = 0;
                // Computes the slot count as the highest placeholder index plus one, not as the
                // number of placeholders. A template can use its slots in any order, as the
                // disengage template does by placing {2} before {1}. Example: the apex template
                // uses {0} through {7}, so slots is 8. A template with only {0} gives 1. One with
                // no placeholders gives 0, and then the German text must contain no numbers at
                // all.
                foreach (Match slot in Regex.Matches(format, @"\{(\d+)\}")) slots = System.Math.Max(slots, int.Parse(slot.Groups[1].Value)+1);
                // The template is filled only when the counts match exactly. Otherwise the code
                // drops through and returns German, so a mismatch never yields a half-filled
                // English string. Each argument is the i-th German number with its decimal comma
                // turned into a point. Example: German numbers 2, 200 and 0,5 become the strings
                // "2", "200" and "0.5" for {0}, {1} and {2}. The text is copied as written, not
                // parsed, so "1,0" stays "1.0" rather than becoming "1".
                if (found.Count == slots) { var args = new object[slots]; for (int i=0;i<slots;i++) args[i]=found[i].Value.Replace(',', '.'); return string.Format(format, args); }
            }
            // Reached when there is no exact entry, no template for the token, or a number count
            // mismatch. The caller then gets the input unchanged, and Add registers German text as
            // the English value.
            return german;
        }
        /// <summary>
        /// German is registered first under the "de" language code. The English result is then
        /// registered with no language argument, under the same token. Both registrations happen on
        /// every call, so each token gets a German value plus a default value. The default value is
        /// the German string itself when English finds no translation. Callers pass the German
        /// wording, and all English output is derived from it here.
        /// </summary>
        public static void Add(string token, string german) { LanguageAPI.Add(token, german, "de"); LanguageAPI.Add(token, English(token, german)); }
    }
}
