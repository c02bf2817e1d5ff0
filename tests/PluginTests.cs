using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace CN_AllInOne.Tests
{
    /// <summary>
    /// The plug-in is loaded once, as the host loads it: Harmony hooks are process-wide.
    /// </summary>
    public class PluginTests
    {
        static readonly TMP_Text BeforeTmp = new TMP_Text { text = "Start Game" };
        static readonly UnityEngine.UI.Text BeforeUi = new UnityEngine.UI.Text { text = "Start Game" };
        static readonly MonoBehaviour Plugin;
        static readonly string LoadLog;

        static PluginTests()
        {
            var type = Assembly.Load("CN_AllInOne").GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
            Plugin = (MonoBehaviour)Activator.CreateInstance(type);
            LoadLog = Capture(() =>
            {
                foreach (string message in new[] { "Awake", "Start" })
                    type.GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);
            });
        }

        static string Capture(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void LoadReadsTheTableAndInstallsTheHooks()
        {
            Assert.Contains("共 9 条翻译", LoadLog);
            Assert.Contains("数字模板 4 条, 正则模板 4 条", LoadLog);
            Assert.Contains("找到 Per owned card 模板", LoadLog);
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (string method in new[] { "TMP_Text.set_text", "TMP_Text.SetText", "Text.set_text", "GUIStyle.Draw", "GUI.Label", "GUILayout.Button" })
                Assert.Contains(method, patched);
        }
    }
}
