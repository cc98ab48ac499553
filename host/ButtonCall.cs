using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>
    /// A UI button as a prefab file holds it: a click makes the call the file lists for its OnClick, a
    /// method of a component in the same prefab, with no argument or one string (Unity's persistent call).
    /// </summary>
    public class ButtonCall : MonoBehaviour, IPointerClickHandler
    {
        public MonoBehaviour target;
        public string method;
        public string argument;

        public void OnPointerClick(PointerEventData eventData)
        {
            System.Reflection.MethodInfo tMethod = target.GetType().GetMethod(method);
            tMethod.Invoke(target, tMethod.GetParameters().Length == 0 ? null : new object[] { argument });
        }

        /// <summary>Makes go a button that calls target's method with argument (with none when argument is null).</summary>
        public static void Add(GameObject go, MonoBehaviour target, string method, string argument = null)
        {
            ButtonCall tCall = go.AddComponent<ButtonCall>();
            tCall.target = target;
            tCall.method = method;
            tCall.argument = argument;
        }
    }
}
