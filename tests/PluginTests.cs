/*
 * Loads the plug-in once, the way the host does. The static constructor finds the type marked
 * BepInPlugin, creates it, and calls its private Awake and then Start while capturing console
 * output. The tests share that one instance and its process-wide Harmony hooks. They check the
 * load log, the patched methods, translation through TextMeshPro, Unity UI and IMGUI, the delayed
 * rescan coroutine, and the lookup rules.
 */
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
        /// <summary>
        /// Static field initializers run before the static constructor body. So these two texts are
        /// set before the hooks exist, and they stay English until the rescan runs.
        /// </summary>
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
                // Awake must run before Start, as it does in Unity. Both methods are private
                // instance methods, which is why NonPublic is needed.
                foreach (string message in new[] { "Awake", "Start" })
                    type.GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);
            });
        }

        /// <summary>
        /// Console.Out is restored in finally even if the action throws, so later output is never
        /// lost. The GUI stub prints through the console, which lets this capture what was drawn.
        /// </summary>
        static string Capture(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Reading text back after setting it shows what the hooked setter stored.
        /// </summary>
        static string Tmp(string text) => new TMP_Text { text = text }.text;

        [Fact]
        public void LoadReadsTheTableAndInstallsTheHooks()
        {
            // The count of nine matches the entries in TranslationData.GetTranslations.
            Assert.Contains("共 9 条翻译", LoadLog);
            Assert.Contains("数字模板 4 条, 正则模板 4 条", LoadLog);
            Assert.Contains("找到 Per owned card 模板", LoadLog);
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (string method in new[] { "TMP_Text.set_text", "TMP_Text.SetText", "Text.set_text", "GUIStyle.Draw", "GUI.Label", "GUILayout.Button" })
                Assert.Contains(method, patched);
        }

        [Fact]
        public void TextMeshProHoldsTheChinese()
        {
            var setText = new TMP_Text();
            setText.SetText("Start Game");
            Assert.Equal("开始游戏", setText.text);
            Assert.Equal("开始游戏", Tmp("Start Game"));
        }

        [Fact]
        public void UnityUiTextHoldsTheChinese()
        {
            Assert.Equal("开始游戏", new UnityEngine.UI.Text { text = "Start Game" }.text);
        }

        [Fact]
        public void ImGuiDrawsTheChineseWithTheCjkFont()
        {
            string drawn = Capture(() =>
            {
                GUI.Label(new Rect(), "Iron Sword");
                GUI.Label(new Rect(), new GUIContent("Iron Sword"));
                GUILayout.Button("Iron Sword");
            });
            // Each of the three calls ends in GUIStyle.Draw, which prints "[GUI] " plus the text,
            // so three translated lines are expected. TextField must give back its English
            // unchanged.
            Assert.Equal(3, drawn.Split('\n').Count(line => line.StartsWith("[GUI] 铁剑")));
            Assert.NotNull(GUI.skin.font);
            Assert.Equal("Iron Sword", GUI.TextField(new Rect(), "Iron Sword"));
        }

        [Fact]
        public void RescanTranslatesTextSetBeforeTheLoad()
        {
            Assert.Equal("Start Game", BeforeTmp.text);
            // The plug-in must have started exactly one coroutine, paused on a 20-second real-time
            // wait. One MoveNext runs the rescan that translates text set before the load.
            var routine = Plugin.Coroutines.Single();
            Assert.Equal(20f, ((WaitForSecondsRealtime)routine.Current).waitTime);
            routine.MoveNext();
            Assert.Equal("开始游戏", BeforeTmp.text);
            Assert.Equal("开始游戏", BeforeUi.text);
        }

        [Theory]
        [InlineData("<b>Start Game</b>", "开始游戏")]
        [InlineData("READY  ？", "准备好了？")]
        [InlineData("Iron Sword x3", "铁剑 x3")]
        [InlineData("Gain 12 gold, 3.5 per turn", "每回合3.5金币，立即获得12金币")]
        [InlineData("Iron Rune of Fire", "火焰的Iron符文")]
        [InlineData("Fire Damage: 10 / Mystery", "火焰伤害: 10 / Mystery")]
        [InlineData("Deal {0} damage", "造成0点伤害")]
        public void LookupRulesTranslate(string english, string chinese)
        {
            Assert.Equal(chinese, Tmp(english));
        }

        [Theory]
        [InlineData("开始 Game")]
        [InlineData("12 / 34")]
        [InlineData("Unknown words")]
        [InlineData("")]
        public void LookupRulesLeaveAlone(string text)
        {
            Assert.Equal(text, Tmp(text));
        }
    }
}
