using Game;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// A UI button known by its key (handled by name) or by its id (handled by id when not None).
    /// A press goes out on the shared TallenorUIButtonClickSignal; the popup or scene that owns
    /// the button handles it.
    /// </summary>
    public class TallenorUINormalButton : MonoBehaviour
    {
        public string ButtonKey;
        public TallenorUIButtonID ButtonID;

        public void OnClick()
        {
            TallenorRoot.GetInstance<TallenorUIButtonClickSignal>().Dispatch(this);
        }
    }
}
