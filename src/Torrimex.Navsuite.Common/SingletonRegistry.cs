/*
 * Keeps one instantiation state per type in a shared dictionary; each call overwrites the state
 * the type had before.
 */
using System;
using System.Collections.Generic;

namespace Torrimex.Navsuite.SingletonManagement
{
    public enum InstantiationState
    {
        inConstruction,
        constructed,
        inDestruction
    }

    /// <summary>
    /// Records the instantiation state of each singleton type.
    /// </summary>
    public static class SingletonRegistry
    {
        static Dictionary<Type, InstantiationState> _States = new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type type, InstantiationState state)
        {
            // Locking the dictionary lets several threads set states at once without corrupting
            // it.
            lock (_States)
            {
                _States[type] = state;
            }
        }
    }
}
