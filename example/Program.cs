// The host's part of a start, as the loader and the game do it: the plugin is found and added to a
// GameObject, the game's singletons and a local player are made, and some frames run.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "MagicOverhaulExample");
Directory.CreateDirectory(Paths.GameRootPath);
Console.WriteLine("Game folder: " + Paths.GameRootPath);

// The loader: the non-abstract BaseUnityPlugin type with [BepInPlugin] in the plugin's assembly.
var assembly = Assembly.Load("MagicOverhaul");
var pluginType = assembly.GetTypes().Single(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
var info = pluginType.GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"Loading {info.Name} {info.Version} ({pluginType.FullName})");
new GameObject(info.GUID).AddComponent(pluginType);

// The game: its singletons, then the local player.
static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
Make<ZNet>("ZNet");
Make<ZNetScene>("ZNetScene");
Make<ObjectDB>("ObjectDB");
Make<ZoneSystem>("ZoneSystem");
Make<MessageHud>("MessageHud");
var camera = Make<GameCamera>("GameCamera");
camera.gameObject.AddComponent<Camera>();

var playerObject = new GameObject("Player");
playerObject.SetActive(false);
playerObject.layer = LayerMask.NameToLayer("character");
playerObject.AddComponent<ZNetView>();
playerObject.AddComponent<ZSyncAnimation>();
playerObject.AddComponent<Rigidbody>();
playerObject.AddComponent<CapsuleCollider>();
var visual = new GameObject("Visual");
visual.transform.SetParent(playerObject.transform);
visual.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "Attack1" });
var player = playerObject.AddComponent<Player>();
playerObject.SetActive(true);
player.SetLocalPlayer();

for (int frame = 0; frame < 10; frame++)
{
    Engine.Frame();
}

Console.WriteLine($"Ran {Engine.FrameCount} frames. Logged:");
foreach (var line in UnityEngine.Debug.Logged)
{
    Console.WriteLine("  " + line);
}
