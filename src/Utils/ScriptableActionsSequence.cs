/*
 * Base asset type whose subclasses yield a coroutine of actions.
 */
using System.Collections;
using UnityEngine;

namespace Utils
{
    public abstract class ScriptableActionsSequence : ScriptableObject
    {
        public abstract IEnumerator PerformActions();
    }
}
