// Stand-in for TextMeshPro's text component, which cannot run here. SetText writes the text
// without going through the text setter, as the real one does.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        string m_text;

        public string text
        {
            get => m_text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_text = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string text)
        {
            m_text = text;
        }
    }
}
