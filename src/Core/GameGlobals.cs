/*
 * Static state shared by the whole process: a current game state, a clip-state holder created when
 * the type loads, three flags that start false, and two parameterless events. Handlers added
 * through EventA or EventB go into private delegate fields. The matching Raise method calls them
 * in the order they were added, and does nothing when none are attached.
 */
using System;

namespace Core
{
    public class GameGlobals
    {
        public static GameState gameState;

        private static Action eventAHandlers;
        private static Action eventBHandlers;
        public static ClipsStates clipsStates = new ClipsStates();
        public static bool pushBubbleAllowed = false;
        public static bool hideBottleAfterPush = false;
        public static bool bubbleSplashForPipeDevice = false;

        public static event Action EventA
        {
            add { eventAHandlers += value; }
            remove { eventAHandlers -= value; }
        }

        public static event Action EventB
        {
            add { eventBHandlers += value; }
            remove { eventBHandlers -= value; }
        }

        public static void RaiseEventA()
        {
            if (eventAHandlers != null)
                eventAHandlers();
        }

        public static void RaiseEventB()
        {
            if (eventBHandlers != null)
                eventBHandlers();
        }
    }
}
