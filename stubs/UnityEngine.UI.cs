// Stand-in for Unity's UI text component, which cannot run here.
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
