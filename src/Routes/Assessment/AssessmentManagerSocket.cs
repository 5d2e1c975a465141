/*
 * ScriptableObject slot through which scene objects that reference the same asset share one
 * IAssessmentManager; the reference is cleared when the asset awakes or is destroyed.
 */
using Routes.Assessment;
using UnityEngine;

namespace Routes.Assessment
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Assessment Manager Socket")]
    public class AssessmentManagerSocket : ScriptableObject
    {
        public IAssessmentManager Instance { get; set; }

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
