// The host's part, as the game and BepInEx would play it: the game's mixer groups, the plug-in
// loaded, its valuable spawned, grabbed by the local player, hit and released.
using System;
using System.Linq;
using Megafon;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.Audio;

// Recreates the host's start-up in order: the mixer groups exist before the plug-in loads, the
// plug-in registers one valuable, and that valuable is activated before its looping source and
// lamp are looked up. The run then prints loop volume, lamp angle, light, glow and overlay while
// the item is held, after two hits and after release.
foreach (var name in new[] { "Master", "Music", "SFX" }) new AudioMixerGroup(name);
new GameObject("BepInEx").AddComponent<Plugin>();
// Single throws unless the plug-in registered exactly one valuable.
var item = Valuables.RegisteredValuables.Single();
item.SetActive(true);
// Exactly one looping source and one light must exist, and the light shares its object with the
// lamp's renderer.
var loop = Resources.FindObjectsOfTypeAll<AudioSource>().Single(s => s.loop);
var lamp = Resources.FindObjectsOfTypeAll<Light>().Single();
var emission = lamp.GetComponent<MeshRenderer>().material;
Console.WriteLine($"Предмет «{item.name}» зарегистрирован, группа микшера: {loop.outputAudioMixerGroup?.name ?? "нет"}");

void Show(string when)
{
    string screen = Engine.Drawn.Count == 0 ? "чистый" : $"белеет, непрозрачность {Engine.Drawn.Single().a:0.00}";
    Console.WriteLine($"{when}: петля {loop.volume:0.00} ({(loop.isPlaying ? "играет" : "молчит")}), лампа повёрнута на {lamp.transform.localEulerAngles.y:0}°, " +
        $"свет {lamp.intensity:0.00}, свечение {emission.GetColor("_EmissionColor").r:0.00}, экран {screen}");
}

void Run(float seconds, string when)
{
    // One second is 60 frames of 1/60 s, and every 15th frame prints, so each run prints four
    // lines.
    for (int i = 1; i <= seconds * 60; i++)
    {
        Engine.Frame(1f / 60f);
        if (i % 15 == 0) Show($"{when}, {i / 60f:0.00} с");
    }
}

Console.WriteLine("Локальный игрок берёт предмет");
var grabber = new GameObject("Игрок").AddComponent<PhysGrabber>();
grabber.isLocal = true;
var grab = item.GetComponent<PhysGrabObject>();
grab.playerGrabbing.Add(grabber);
grab.grabbed = true;
Run(1f, "В руках");
Console.WriteLine("Удар на скорости 6");
Engine.Collide(item, new Vector3(6f, 0f, 0f));
Console.WriteLine("Удар на скорости 1");
Engine.Collide(item, new Vector3(1f, 0f, 0f));
Console.WriteLine("Игрок отпускает предмет");
grab.playerGrabbing.Clear();
grab.grabbed = false;
Run(1f, "После");
