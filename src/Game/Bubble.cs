using UnityEngine;

namespace Game
{
    /// <summary>
    /// A bubble of the mini-game. MiniGameMenu moves it by these values; a tap pops it.
    /// </summary>
    public class Bubble : MonoBehaviour
    {
        public float SpeedX;
        public float SpeedY;
        public float AngelX;
        public float AngelY;
        public Vector3 Impule;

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
