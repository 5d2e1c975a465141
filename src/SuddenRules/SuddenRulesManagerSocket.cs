/*
 * Shared asset that holds the live rules manager so other objects can reach it, clearing the
 * reference in Awake and OnDestroy.
 */
using UnityEngine;

namespace SuddenRules
{
	[CreateAssetMenu(menuName = "Scriptable Objects/SuddenRules Manager Socket")]
	public class SuddenRulesManagerSocket : ScriptableObject
	{
		public ISuddenRulesManager Instance { get; set; }

		private void Awake()
		{
			Instance = null;
		}

		private void OnDestroy()
		{
			Instance = null;
		}
	}
}
