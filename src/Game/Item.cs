using UnityEngine;

namespace Game
{
    /// <summary>
    /// A falling item of the mini-game; a tap catches it.
    /// </summary>
    public class Item : MonoBehaviour
    {
        private System.Action callback;

        public void SetData(System.Action callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Only the first tap calls back.
        /// </summary>
        void OnClick()
        {
            System.Action call = this.callback;
            this.callback = null;
            if (call != null)
                call();
        }
    }
}
