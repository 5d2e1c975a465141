/*
 * Data asset that stores the integer value of one bill and is created from the editor's asset
 * menu.
 */
using UnityEngine;

namespace Money
{
    [CreateAssetMenu(fileName = "Bill", menuName = "Scriptable Objects/Bill", order = 0)]
    public class Bill : ScriptableObject
    {
        [SerializeField] private int value;
        public int Value => value;
    }
}
