/*
 * Holds the global game state in static properties, starting at GameState.Normal. SetState saves
 * the old value in PrevoiusState, replaces CurrentState and then raises EvStateChanged for any
 * subscribers.
 */
using System;

namespace MELLENIA {

    public static class GameStateModule {
        static GameStateModule()
        {
            CurrentState = GameState.Normal;
        }
        
        public static event Action EvStateChanged;
        public static GameState CurrentState { get; private set; }
        public static GameState PrevoiusState { get; private set; }
        
        public static void SetState(GameState state)
        {
            PrevoiusState = CurrentState;
            CurrentState = state;

            OnStateChanged();
        }

        private static void OnStateChanged()
        {
            if (EvStateChanged != null)
                EvStateChanged();
        }
    }
}
