// The stand-in host's reset hook for the UI area: clears the event system's static state.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Host
    {
        static partial void ResetUI()
        {
            EventSystem.ResetStatics();
        }
    }
}
