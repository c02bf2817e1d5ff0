/*
 * Builds the English-to-Chinese lookup table as a new dictionary on every call. Each {n} in a
 * template value takes the text that filled the same {n} in the key, even where the order is
 * swapped, as in the gold entry.
 */
using System.Collections.Generic;

namespace CN_AllInOne
{
    /// <summary>
    /// The translation table, English to Chinese. Keys with {n} placeholders are templates.
    /// </summary>
    static class TranslationData
    {
        public static Dictionary<string, string> GetTranslations()
        {
            return new Dictionary<string, string>
            {
                { "Start Game", "开始游戏" },
                { "Ready?", "准备好了？" },
                { "Iron Sword", "铁剑" },
                { "Fire", "火焰" },
                { "Fire Damage", "火焰伤害" },
                { "Deal {0} damage", "造成{0}点伤害" },
                { "Gain {0} gold, {1} per turn", "每回合{1}金币，立即获得{0}金币" },
                { "Gain {0} Block per owned card", "每张已拥有卡牌获得{0}点格挡" },
                { "{0} Rune of {1}", "{1}的{0}符文" },
            };
        }
    }
}
