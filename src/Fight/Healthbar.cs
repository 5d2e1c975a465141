using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fight
{
    /// <summary>
    /// The opponent's health bar in a fight: a name label and a fill image whose fill is the
    /// health fraction (a ShrinkBar may trail it).
    /// </summary>
    public class Healthbar : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameTMP;
        [SerializeField] private Image fillImage;

        private int _maxHealth = 1;

        public void SetName(string fullName)
        {
            nameTMP.text = fullName;
        }

        public void Initialize(int maxHealth, int health)
        {
            _maxHealth = Mathf.Max(1, maxHealth);
            UpdateHealth(health);
        }

        public void UpdateHealth(int health)
        {
            fillImage.fillAmount = Mathf.Clamp01((float)health / _maxHealth);
        }
    }
}
