// The start. It plays the host's part: BepInEx loading the plug-in, the game setting and drawing
// each command-line argument, and Unity resuming the plug-in's rescan routine.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using TMPro;
using UnityEngine;

// The texts the game had already set before the plug-in loaded.
var before = args.Select(arg => (tmp: new TMP_Text { text = arg }, ui: new UnityEngine.UI.Text { text = arg })).ToArray();

// As BepInEx does: create the [BepInPlugin] class, then send it Awake and Start.
var type = Assembly.Load("CN_AllInOne").GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
var plugin = (MonoBehaviour)Activator.CreateInstance(type);
foreach (string message in new[] { "Awake", "Start" })
    type.GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

foreach (string arg in args)
{
    var tmp = new TMP_Text { text = arg };
    var setText = new TMP_Text();
    setText.SetText(arg);
    var ui = new UnityEngine.UI.Text { text = arg };
    Console.WriteLine($"\"{arg}\": TMP_Text.text \"{tmp.text}\", TMP_Text.SetText \"{setText.text}\", UI Text \"{ui.text}\"");
    GUI.Label(new Rect(), arg);
    GUI.Label(new Rect(), new GUIContent(arg));
    GUILayout.Button(arg);
}

// As Unity does: wait the real time the routine asked for, then resume it.
var routine = plugin.Coroutines[0];
float seconds = ((WaitForSecondsRealtime)routine.Current).waitTime;
Console.WriteLine($"Waiting {seconds} s of real time for the rescan");
Thread.Sleep(TimeSpan.FromSeconds(seconds));
routine.MoveNext();
foreach (var (tmp, ui) in before)
    Console.WriteLine($"Set before the load, after the rescan: TMP_Text \"{tmp.text}\", UI Text \"{ui.text}\"");
