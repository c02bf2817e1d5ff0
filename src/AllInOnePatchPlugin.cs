/*
 * Replaces English UI text in a Unity game with Chinese at runtime. Awake builds four lookup
 * tables from the TranslationData dictionary: exact keys, normalized keys, numeric templates and
 * regex templates. It then installs Harmony postfixes on the TMP_Text and UI.Text setters and
 * prefixes on IMGUI draw calls, and all of these send strings through TranslateText. A coroutine
 * started in Start rescans every text component every 20 seconds. Lookup tries an exact match, a
 * normalized match, an "xN" suffix, templates and then separator-split segments, and remembers
 * misses. The shared Applying flag stops the plugin's own writes from being translated again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CN_AllInOne
{
    [BepInPlugin("com.chinese.patch.allinone", "CN 全模组汉化补丁", "1.11.6")]
    public class AllInOnePatchPlugin : BaseUnityPlugin
    {
        static BepInEx.Logging.ManualLogSource Log;
        internal static Dictionary<string, string> Translations;
        /// <summary>
        /// Keys are passed through StripRichText and then Norm. When two source keys collapse to
        /// the same normalized key, the value of the first one enumerated is kept.
        /// </summary>
        static Dictionary<string, string> NormDict;
        /// <summary>
        /// Holds only keys that contain both braces, normalized by NormTemplate. For example "Deal
        /// {0} damage!" becomes "DEAL{0}DAMAGE".
        /// </summary>
        static Dictionary<string, string> TemplateDict;
        /// <summary>
        /// This list and RegexTemplateVarCount are parallel, so entry i of one belongs with entry i
        /// of the other. Awake appends to both in the same step after the Regex compiles, which
        /// keeps them aligned.
        /// </summary>
        static readonly List<KeyValuePair<Regex, string>> RegexTemplates = new List<KeyValuePair<Regex, string>>();
        static readonly List<int> RegexTemplateVarCount = new List<int>();
        /// <summary>
        /// The capturing group makes Regex.Split keep each separator as its own array element, so
        /// TranslateSegments can rejoin the parts with string.Concat and keep the original
        /// punctuation.
        /// </summary>
        static readonly Regex SegmentRe = new Regex(@"([·:：\-|/])", RegexOptions.Compiled);
        /// <summary>
        /// For "Iron Sword x3", group 1 is "Iron Sword" and group 2 is "3". The lazy group plus the
        /// required whitespace means only a final " xN" is taken as the count.
        /// </summary>
        static readonly Regex SuffixRe = new Regex(@"^(.+?)\s+x(\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches integers and decimals written with "." or ",". For example "1,5" and "2.25" each
        /// count as one number.
        /// </summary>
        static readonly Regex NumberRe = new Regex(@"\d+(?:[.,]\d+)?", RegexOptions.Compiled);
        /// <summary>
        /// Holds stripped texts for which every lookup stage failed. TranslateText and
        /// TranslateSilent check the incoming text against it first so they can skip the whole
        /// pipeline.
        /// </summary>
        static readonly HashSet<string> MissCache = new HashSet<string>();
        /// <summary>
        /// Set while the plugin itself assigns text. The setter postfix that fires on that
        /// assignment sees the flag and returns at once.
        /// </summary>
        static bool Applying;
        static Font ImGuiCjkFont;
        /// <summary>
        /// Makes sure font creation is tried only once. If it failed, ImGuiCjkFont stays null and
        /// both IMGUI prefixes skip translation from then on.
        /// </summary>
        static bool ImGuiFontTried;

        /// <summary>
        /// The tables are built before any patch is installed, so a postfix that fires right after
        /// patching already finds the dictionaries filled.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            Translations = TranslationData.GetTranslations();
            NormDict = new Dictionary<string, string>();
            foreach (var kv in Translations)
            {
                // Tags are stripped before normalizing, so "<b>Attack!</b>" and "attack！" both
                // land on "ATTACK!".
                string k = Norm(StripRichText(kv.Key));
                if (!NormDict.ContainsKey(k)) NormDict[k] = kv.Value;
            }

            TemplateDict = new Dictionary<string, string>();
            foreach (var kv in Translations)
            {
                if (kv.Key.IndexOf('{') < 0 || kv.Key.IndexOf('}') < 0) continue;

                string nt = NormTemplate(StripRichText(kv.Key));
                if (!TemplateDict.ContainsKey(nt)) TemplateDict[nt] = kv.Value;

                try
                {
                    // Counts every "{n}" in the raw key, not distinct indices. "{0} and {0}"
                    // therefore gives 2, matching the two capture groups the pattern will have.
                    int varCount = 0;
                    foreach (Match ph in Regex.Matches(kv.Key, @"\{\d+\}")) varCount++;
                    // Worked trace: "Deal {0} damage" loses its whitespace and becomes
                    // "Deal{0}damage". Regex.Escape turns "{" into "\{" but leaves "}" alone. The
                    // next line swaps "\{0}" for "(.*?)", giving "^Deal(.*?)damage$".
                    string pattern = Regex.Replace(StripRichText(kv.Key), @"\s+", "");
                    string escaped = Regex.Escape(pattern);
                    escaped = Regex.Replace(escaped, @"\\\{\d+\}", "(.*?)");
                    Regex re = new Regex("^" + escaped + "$", RegexOptions.IgnoreCase);
                    RegexTemplates.Add(new KeyValuePair<Regex, string>(re, kv.Value));
                    RegexTemplateVarCount.Add(varCount);
                }
                catch { }
            }

            // Created before the Patch methods run, because they read this field.
            harmony = new Harmony("com.chinese.patch.allinone");
            // Each group of patches is guarded separately, so a failure in one still leaves the
            // others installed.
            try { PatchTMPText(); } catch (Exception e) { Log.LogWarning("PatchTMPText 失败: " + e.Message); }
            try { PatchTMPTextSetText(); } catch (Exception e) { Log.LogWarning("PatchTMPTextSetText 失败: " + e.Message); }
            try { PatchUnityText(); } catch (Exception e) { Log.LogWarning("PatchUnityText 失败: " + e.Message); }
            try { PatchImGui(); } catch (Exception e) { Log.LogWarning("PatchImGui 失败: " + e.Message); }

            Log.LogInfo("CN 全模组汉化补丁已加载，共 " + Translations.Count + " 条翻译");
            Log.LogInfo("[模板] 数字模板 " + TemplateDict.Count + " 条, 正则模板 " + RegexTemplates.Count + " 条");
            // Logs the first regex template whose value contains the given text, together with its
            // pattern and placeholder count.
            for (int x = 0; x < RegexTemplates.Count; x++)
            {
                try
                {
                    if (RegexTemplates[x].Value.Contains("已拥有卡牌"))
                    {
                        Log.LogInfo("[模板诊断] 找到 Per owned card 模板: " + RegexTemplates[x].Key + " | 变量数 " + RegexTemplateVarCount[x]);
                        break;
                    }
                }
                catch { }
            }
        }

        Harmony harmony;

        void Start()
        {
            StartCoroutine(ScanAndTranslate());
        }

        /// <summary>
        /// Waits 20 real-time seconds, so the interval is unaffected by Time.timeScale. It then
        /// translates any TMP_Text or UI.Text whose text did not go through a patched path.
        /// </summary>
        static System.Collections.IEnumerator ScanAndTranslate()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(20f);
                try
                {
                    TMP_Text[] tmpTexts = UnityEngine.Object.FindObjectsOfType<TMP_Text>();
                    for (int idx = 0; idx < tmpTexts.Length; idx++)
                    {
                        TMP_Text t = tmpTexts[idx];
                        if (t == null) continue;
                        string s = t.text;
                        if (string.IsNullOrEmpty(s)) continue;
                        string cn = TranslateSilent(s);
                        if (cn != null)
                        {
                            // Raised so that the patched setter's postfix ignores this write.
                            Applying = true;
                            try { t.text = cn; }
                            finally { Applying = false; }
                        }
                    }
                    UnityEngine.UI.Text[] uiTexts = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>();
                    for (int idx = 0; idx < uiTexts.Length; idx++)
                    {
                        UnityEngine.UI.Text t = uiTexts[idx];
                        if (t == null) continue;
                        string s = t.text;
                        if (string.IsNullOrEmpty(s)) continue;
                        string cn = TranslateSilent(s);
                        if (cn != null)
                        {
                            Applying = true;
                            try { t.text = cn; }
                            finally { Applying = false; }
                        }
                    }
                }
                catch { }
            }
        }

        void PatchTMPText()
        {
            var setter = typeof(TMP_Text).GetProperty("text").GetSetMethod();
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchTMPTextPostfix",
                BindingFlags.NonPublic | BindingFlags.Static);
            harmony.Patch(setter, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>
        /// Patches each public SetText overload whose first parameter is a string and which has at
        /// most two parameters. Overloads with more parameters are left alone. A failure on one
        /// overload does not stop the others.
        /// </summary>
        void PatchTMPTextSetText()
        {
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchTMPSetTextPostfix",
                BindingFlags.NonPublic | BindingFlags.Static);
            var methods = typeof(TMP_Text).GetMethods(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < methods.Length; i++)
            {
                var m = methods[i];
                if (m.Name != "SetText") continue;
                var ps = m.GetParameters();
                if (ps.Length < 1) continue;
                if (ps[0].ParameterType != typeof(string)) continue;
                if (ps.Length > 2) continue;
                try { harmony.Patch(m, postfix: new HarmonyMethod(postfix)); } catch { }
            }
        }

        void PatchUnityText()
        {
            var setter = typeof(UnityEngine.UI.Text).GetProperty("text").GetSetMethod();
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchUnityTextPostfix",
                BindingFlags.NonPublic | BindingFlags.Static);
            harmony.Patch(setter, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>
        /// Harmony binds prefix arguments by parameter name, which is why only string parameters
        /// literally named "text" get the ref-string prefix. When an overload has both kinds of
        /// parameter, the string prefix is preferred.
        /// </summary>
        void PatchImGui()
        {
            var prefixText = typeof(AllInOnePatchPlugin).GetMethod("PatchGUITextPrefix",
                BindingFlags.NonPublic | BindingFlags.Static);
            var prefixContent = typeof(AllInOnePatchPlugin).GetMethod("PatchGUIContentPrefix",
                BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                int okCount = 0, failCount = 0;
                string firstFailInfo = "";
                var methods = typeof(GUIStyle).GetMethods(BindingFlags.Public | BindingFlags.Instance);
                for (int i = 0; i < methods.Length; i++)
                {
                    var m = methods[i];
                    if (m.Name != "Draw") continue;
                    var ps = m.GetParameters();
                    bool hasStringText = false, hasGUIContent = false;
                    foreach (var p in ps)
                    {
                        if (p.ParameterType == typeof(string) && p.Name == "text") hasStringText = true;
                        if (p.ParameterType == typeof(GUIContent)) hasGUIContent = true;
                    }
                    if (!hasStringText && !hasGUIContent) continue;
                    try
                    {
                        if (hasStringText)
                            harmony.Patch(m, prefix: new HarmonyMethod(prefixText));
                        else
                            harmony.Patch(m, prefix: new HarmonyMethod(prefixContent));
                        okCount++;
                    }
                    catch (Exception inner)
                    {
                        failCount++;
                        if (firstFailInfo.Length == 0) firstFailInfo = m.ToString() + " -> " + inner.Message;
                    }
                }
                Log.LogInfo("GUIStyle.Draw 补丁结果: 成功 " + okCount + " 个重载, 失败 " + failCount + " 个" + (firstFailInfo.Length > 0 ? " | 首个失败: " + firstFailInfo : ""));
            }
            catch (Exception e) { Log.LogWarning("Patch GUIStyle.Draw 失败: " + e.Message); }

            // Overloads of the listed GUI and GUILayout methods whose text arrives as string[] or
            // GUIContent[] match neither test, so neither branch patches them.
            Type[] apiTypes = { typeof(GUI), typeof(GUILayout) };
            for (int ti = 0; ti < apiTypes.Length; ti++)
            {
                var t = apiTypes[ti];
                var methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static);
                for (int i = 0; i < methods.Length; i++)
                {
                    var m = methods[i];
                    if (m.Name != "Label" && m.Name != "Button" && m.Name != "Box" && m.Name != "Window"
                        && m.Name != "Toggle" && m.Name != "RepeatButton" && m.Name != "Toolbar"
                        && m.Name != "SelectionGrid")
                        continue;
                    var ps = m.GetParameters();
                    bool hasString = false, hasContent = false;
                    foreach (var p in ps)
                    {
                        if (p.ParameterType == typeof(string) && p.Name == "text") hasString = true;
                        if (p.ParameterType == typeof(GUIContent)) hasContent = true;
                    }
                    try
                    {
                        if (hasString)
                            harmony.Patch(m, prefix: new HarmonyMethod(prefixText));
                        else if (hasContent)
                            harmony.Patch(m, prefix: new HarmonyMethod(prefixContent));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Runs after the setter has stored the value. It reads the value back and, if a
        /// translation exists, writes it again through TranslateAndSet.
        /// </summary>
        static void PatchTMPTextPostfix(TMP_Text __instance)
        {
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        static void PatchTMPSetTextPostfix(TMP_Text __instance)
        {
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        static void PatchUnityTextPostfix(UnityEngine.UI.Text __instance)
        {
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        /// <summary>
        /// Font creation is deferred to the first IMGUI prefix call, which runs inside an IMGUI
        /// draw, and that is where GUI.skin is assigned. Every later call just reports whether
        /// creation succeeded.
        /// </summary>
        static bool EnsureImGuiFont()
        {
            if (ImGuiFontTried) return ImGuiCjkFont != null;
            ImGuiFontTried = true;
            try
            {
                string[] candidates = { "Microsoft YaHei", "微软雅黑", "SimHei", "黑体", "SimSun", "宋体" };
                // Asks the OS for the first installed font from the candidate list, at size 15.
                ImGuiCjkFont = Font.CreateDynamicFontFromOSFont(candidates, 15);
                if (ImGuiCjkFont != null)
                {
                    GUI.skin.font = ImGuiCjkFont;
                    Log.LogInfo("已为 IMGUI 注入中文字体");
                }
            }
            catch (Exception e) { Log.LogWarning("IMGUI 字体注入失败: " + e.Message); }
            return ImGuiCjkFont != null;
        }

        /// <summary>
        /// Because text is a ref parameter, replacing it changes what the original method draws.
        /// Nothing is translated unless a CJK-capable font exists, so IMGUI is never handed Chinese
        /// it has no font for.
        /// </summary>
        static void PatchGUITextPrefix(ref string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (!EnsureImGuiFont()) return;
            string cn = TranslateText(text);
            if (cn != null) text = cn;
        }

        /// <summary>
        /// The GUIContent object is changed in place, so the caller's instance keeps the Chinese
        /// text. On later frames ContainsCjk makes this prefix return early.
        /// </summary>
        static void PatchGUIContentPrefix(GUIContent content)
        {
            if (content == null || string.IsNullOrEmpty(content.text)) return;
            if (!EnsureImGuiFont()) return;
            string cn = TranslateText(content.text);
            if (cn != null) content.text = cn;
        }

        /// <summary>
        /// The getter/setter pair lets the three postfixes share one body. The Applying check comes
        /// first so that the re-entrant setter call made here does nothing.
        /// </summary>
        static void TranslateAndSet(Func<string> getter, Action<string> setter)
        {
            if (Applying) return;
            string s = getter();
            if (string.IsNullOrEmpty(s)) return;
            string cn = TranslateText(s);
            if (cn == null) return;
            Applying = true;
            try { setter(cn); }
            finally { Applying = false; }
        }

        /// <summary>
        /// Returns null when the text holds any CJK character, has no ASCII letter, or is already
        /// in MissCache. Otherwise it tries the stages in order and returns the first non-null
        /// result. Direct hits are keyed on the stripped text, so rich-text tags are not carried
        /// into the result.
        /// </summary>
        static string TranslateText(string text)
        {
            if (ContainsCjk(text)) return null;
            if (!HasLetter(text)) return null;
            if (MissCache.Contains(text)) return null;
            string clean = StripRichText(text);
            if (string.IsNullOrEmpty(clean)) return null;
            string cn;
            // A direct hit has no arguments to fill, so CleanPlaceholders turns any "{n}" left in
            // the value into "0".
            if (Translations.TryGetValue(clean, out cn)) return CleanPlaceholders(cn);
            if (NormDict.TryGetValue(Norm(clean), out cn)) return CleanPlaceholders(cn);
            cn = TranslateWithSuffix(clean);
            if (cn != null) return cn;
            cn = TranslateTemplate(clean);
            if (cn != null) return cn;
            cn = TranslateSegments(clean);
            if (cn != null) return cn;
            MissCache.Add(clean);
            return null;
        }

        /// <summary>
        /// Same pipeline as TranslateText with an extra null/empty guard. It is used by the
        /// periodic scan.
        /// </summary>
        static string TranslateSilent(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            if (ContainsCjk(text)) return null;
            if (!HasLetter(text)) return null;
            if (MissCache.Contains(text)) return null;
            string clean = StripRichText(text);
            if (string.IsNullOrEmpty(clean)) return null;
            string cn;
            if (Translations.TryGetValue(clean, out cn)) return CleanPlaceholders(cn);
            if (NormDict.TryGetValue(Norm(clean), out cn)) return CleanPlaceholders(cn);
            cn = TranslateWithSuffix(clean);
            if (cn != null) return cn;
            cn = TranslateTemplate(clean);
            if (cn != null) return cn;
            cn = TranslateSegments(clean);
            if (cn != null) return cn;
            MissCache.Add(clean);
            return null;
        }

        static string TranslateTemplate(string text)
        {
            string r = TranslateNumericTemplate(text);
            if (r != null) return r;
            return TranslateRegexTemplate(text);
        }

        /// <summary>
        /// The text is compacted because the patterns were built without whitespace. The first
        /// pattern in Awake's insertion order that matches wins. Since spaces are gone, "Deal 12
        /// fire damage" against "^Deal(.*?)damage$" captures "12fire".
        /// </summary>
        static string TranslateRegexTemplate(string text)
        {
            try
            {
                if (RegexTemplates.Count == 0) return null;
                string compact = Regex.Replace(text, @"\s+", "");
                for (int i = 0; i < RegexTemplates.Count; i++)
                {
                    Match m = RegexTemplates[i].Key.Match(compact);
                    if (!m.Success) continue;
                    string template = RegexTemplates[i].Value;
                    int varCount = RegexTemplateVarCount[i];
                    // Skips a match that produced fewer groups than placeholders were counted in
                    // the key.
                    if (m.Groups.Count - 1 < varCount) continue;
                    // Placeholders in the value are filled by their number. For the value
                    // "{1} of {0}", "{1}" gets group 2 and "{0}" gets group 1.
                    string result = Regex.Replace(template, @"\{(\d+)\}", delegate(Match ph)
                    {
                        // Placeholder n maps to group n+1. An index beyond varCount fills in as an
                        // empty string.
                        int gi = int.Parse(ph.Groups[1].Value) + 1;
                        string arg = gi <= varCount ? m.Groups[gi].Value : "";
                        // A capture that is itself a bare placeholder such as "{2}" is filled with
                        // "0".
                        if (arg.Length >= 3 && arg[0] == '{' && arg[arg.Length - 1] == '}')
                        {
                            bool allDigits = true;
                            for (int x = 1; x < arg.Length - 1; x++) if (!Char.IsDigit(arg[x])) { allDigits = false; break; }
                            if (allDigits) return "0";
                        }
                        string cnArg;
                        // A captured word, such as an item name, is translated itself when the
                        // dictionaries know it. Otherwise it is inserted unchanged.
                        if (Translations.TryGetValue(arg, out cnArg)) return cnArg;
                        if (NormDict.TryGetValue(Norm(arg), out cnArg)) return cnArg;
                        return arg;
                    });
                    return result;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Worked trace: "Gain 3 gold every 2 turns" becomes "Gain {0} gold every {1} turns" and
        /// then the key "GAIN{0}GOLDEVERY{1}TURNS". In the value, "{0}" is then replaced by "3" and
        /// "{1}" by "2". Placeholders are numbered by position, so a key must number them from 0 in
        /// order of appearance to be found.
        /// </summary>
        static string TranslateNumericTemplate(string text)
        {
            try
            {
                if (TemplateDict == null || TemplateDict.Count == 0) return null;

                MatchCollection nums = NumberRe.Matches(text);
                if (nums.Count == 0) return null;

                var sb = new StringBuilder();
                var matched = new List<string>();
                int last = 0, idx = 0;
                foreach (Match m in nums)
                {
                    sb.Append(text, last, m.Index - last);
                    sb.Append('{').Append(idx).Append('}');
                    matched.Add(m.Value);
                    last = m.Index + m.Length;
                    idx++;
                }
                sb.Append(text, last, text.Length - last);

                string key = NormTemplate(sb.ToString());
                string cn;
                if (!TemplateDict.TryGetValue(key, out cn)) return null;

                for (int i = 0; i < matched.Count; i++)
                {
                    string a = matched[i];
                    if (a.Length >= 3 && a[0] == '{' && a[a.Length - 1] == '}')
                    {
                        bool allDigits = true;
                        for (int x = 1; x < a.Length - 1; x++) if (!Char.IsDigit(a[x])) { allDigits = false; break; }
                        if (allDigits) a = "0";
                    }
                    cn = cn.Replace("{" + i + "}", a);
                }
                return cn;
            }
            catch { return null; }
        }

        /// <summary>
        /// Only texts of 5 to 80 characters are tried. For "Fire Sword - Legendary" the parts are
        /// "Fire Sword ", "-" and " Legendary", and each trimmed part of 3 or more characters is
        /// looked up on its own. Untranslated parts stay in English. The result is null unless at
        /// least one part was replaced.
        /// </summary>
        static string TranslateSegments(string text)
        {
            try
            {
                if (text.Length < 5 || text.Length > 80) return null;
                string[] parts = SegmentRe.Split(text);
                if (parts.Length <= 1) return null;

                bool any = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    string p = parts[i];
                    string trimmed = p.Trim();
                    if (trimmed.Length < 3) continue;
                    if (trimmed == "·" || trimmed == ":" || trimmed == "：" || trimmed == "-"
                        || trimmed == "|" || trimmed == "/")
                        continue;
                    string cn;
                    if (Translations.TryGetValue(trimmed, out cn) || NormDict.TryGetValue(Norm(trimmed), out cn))
                    {
                        // Replacing the trimmed text inside the untrimmed part keeps the
                        // surrounding spaces next to the separators.
                        parts[i] = p.Replace(trimmed, cn);
                        any = true;
                    }
                }
                return any ? string.Concat(parts) : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Keeps braces plus upper-cased letters and digits and drops everything else, so
        /// whitespace and punctuation never affect template matching.
        /// </summary>
        static string NormTemplate(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '{' || c == '}') sb.Append(c);
                else if (Char.IsLetterOrDigit(c)) sb.Append(Char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks up only the base text and appends the original count. "Iron Sword x3" gives the
        /// translation of "Iron Sword" plus " x3". A base shorter than 2 characters is rejected.
        /// </summary>
        static string TranslateWithSuffix(string text)
        {
            try
            {
                Match m = SuffixRe.Match(text);
                if (!m.Success) return null;
                string baseText = m.Groups[1].Value.Trim();
                string count = m.Groups[2].Value;
                if (baseText.Length < 2) return null;
                string cn;
                if (Translations.TryGetValue(baseText, out cn)) return cn + " x" + count;
                if (NormDict.TryGetValue(Norm(baseText), out cn)) return cn + " x" + count;
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Replaces every "{n}" placeholder in a value with "0". Values with no "{" are returned as
        /// they are.
        /// </summary>
        static string CleanPlaceholders(string cn)
        {
            if (string.IsNullOrEmpty(cn) || cn.IndexOf('{') < 0) return cn;
            return Regex.Replace(cn, @"\{\d+\}", "0");
        }

        static string StripRichText(string s)
        {
            if (s.IndexOf('<') < 0) return s;
            // Removes everything from any "<" to the next ">", so a literal "<" in plain text also
            // removes the span up to a later ">".
            return Regex.Replace(s, @"<[^>]*>", "");
        }

        static bool ContainsCjk(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // U+2E80 to U+9FFF covers CJK radicals, kana and unified ideographs. Hangul
                // syllables and fullwidth punctuation such as "：" fall outside this range.
                if (c >= 0x2E80 && c <= 0x9FFF) return true;
            }
            return false;
        }

        static bool HasLetter(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Only ASCII letters count, so strings of digits and symbols are never looked up.
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) return true;
            }
            return false;
        }

        /// <summary>
        /// Upper-cases letters and digits, folds fullwidth "!" and "?" into their ASCII forms, and
        /// drops everything else, braces included. This differs from NormTemplate.
        /// </summary>
        static string Norm(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '!' || c == '\uFF01') { sb.Append('!'); continue; }
                if (c == '?' || c == '\uFF1F') { sb.Append('?'); continue; }
                if (Char.IsLetterOrDigit(c)) sb.Append(Char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }
    }
}
