// Does the host's part: BepInEx creates the plug-in and Unity calls its Awake, then the game runs its
// physics frames. The player walks 2 m/s to a roof, stands under it 15 s, then walks back out.
using System;
using System.Reflection;
using LiveComfort;
using UnityEngine;

var player = new Player { m_nearbyComfort = 3 };   // a fire, a bed and a chair under the roof
Player.m_localPlayer = player;

var plugin = new Plugin();
// Awake and OnDestroy are non-public instance methods, so they are called through reflection. A
// name that is not found throws at Invoke.
void Unity(string message) => typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);
Unity("Awake");

const float dt = 0.02f;   // Unity's fixed time step: 50 frames a second
const float roofStartsAt = 3f;
var seman = player.GetSEMan();
bool inShelter = false, resting = false, rested = false;
var comfort = player.GetComfortLevel();
var roofChangedAt = 0f;
void Say(string text) => Console.WriteLine($"{Time.time,6:0.00} s  {text}");

for (var frame = 1; frame <= 21 * 50; frame++)
{
    Time.time = frame * dt;
    var t = Time.time;
    // x reaches 5 m at 2.5 s and stays there until 17.5 s, then falls back to 0 at 20 s. So the
    // player is under the roof at 3 m from 1.5 s to 18.5 s.
    var x = t < 2.5f ? 2f * t : t < 17.5f ? 5f : Mathf.Max(0f, 5f - 2f * (t - 17.5f));
    player.transform.position = new Vector3(x, 0f, 0f);
    // Only a change sets roofChangedAt, so the delays printed below count from the last change.
    if ((x >= roofStartsAt) != player.m_roofOverhead)
    {
        player.m_roofOverhead = x >= roofStartsAt;
        roofChangedAt = t;
        Say(player.m_roofOverhead ? "walks under the roof" : "walks out from under the roof");
    }

    player.FixedUpdate(dt);

    if (player.InShelter() != inShelter)
    {
        inShelter = !inShelter;
        Say($"InShelter() = {inShelter}, {t - roofChangedAt:0.00} s after the roof {(inShelter ? "appeared" : "went")}");
    }
    if (player.GetComfortLevel() != comfort)
    {
        Say($"comfort level {comfort} -> {player.GetComfortLevel()}");
        comfort = player.GetComfortLevel();
    }
    if (seman.HaveStatusEffect(SEMan.s_statusEffectResting) != resting)
    {
        resting = !resting;
        Say(resting ? "Resting begins" : "Resting ends");
    }
    var restedEffect = seman.GetStatusEffect(SEMan.s_statusEffectRested);
    if (restedEffect != null && !rested)
    {
        rested = true;
        Say($"Rested begins: {restedEffect.GetIconText()}");
    }
    // Every 50 frames, once a second.
    if (restedEffect != null && frame % 50 == 0)
        Say($"Rested {restedEffect.GetIconText()}");
}

Unity("OnDestroy");
