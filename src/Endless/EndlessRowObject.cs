/*
 * Fills one ranking row with rank, name, stops, time and a note sprite, and restyles it as an even
 * row, the player's row or the best row. Each style swaps and tints the left, right and middle
 * frame sprites; only the best style also replaces the rank, stops and time backgrounds. Styles
 * are applied over whatever the row shows now, and nothing here restores the default look, so a
 * reused row keeps its earlier changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Endless
{
    public class EndlessRowObject : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text rankTMP;
        [SerializeField] private TMPro.TMP_Text nameTMP;
        [SerializeField] private TMPro.TMP_Text stopsAmountTMP;
        [SerializeField] private TMPro.TMP_Text timeSpentTMP;
        [SerializeField] private Image noteImage;

        [SerializeField] private Image leftImage;
        [SerializeField] private Image rightImage;
        [SerializeField] private Image middleImage;
        [SerializeField] private Image timeBackgroundImage;
        [SerializeField] private Image stopsBackgroundImage;
        [SerializeField] private Image rankBackgroundImage;
        
        [SerializeField] private Sprite evenLeftImage;
        [SerializeField] private Sprite evenRightImage;
        [SerializeField] private Sprite evenMiddleImage;
        [SerializeField] private Color evenColor;
        
        [SerializeField] private Sprite playerLeftImage;
        [SerializeField] private Sprite playerRightImage;
        [SerializeField] private Sprite playerMiddleImage;
        [SerializeField] private Color playerColor;
        
        [SerializeField] private Sprite bestLeftImage;
        [SerializeField] private Sprite bestRightImage;
        [SerializeField] private Sprite bestMiddleImage;
        [SerializeField] private Color bestColor;
        
        [SerializeField] private Sprite statsBackground;
        [SerializeField] private Sprite numberBackground;

        /// <summary>
        /// timeSpent is in whole seconds and is shown as H:MM:SS, so 125 becomes 0:02:05; the hours
        /// field holds only the hours part of the span.
        /// </summary>
        public void InitializeRowObject(int rank, string name, int stopsAmount, int timeSpent, Sprite noteSprite)
        {
            rankTMP.text = rank.ToString();
            nameTMP.text = name;
            stopsAmountTMP.text = stopsAmount.ToString();
            
            var timeSpentSpan = System.TimeSpan.FromSeconds(timeSpent);
            timeSpentTMP.text =
                $"{timeSpentSpan.Hours:D1}:{timeSpentSpan.Minutes:D2}:{timeSpentSpan.Seconds:D2}";
            
            noteImage.sprite = noteSprite;
        }

        /// <summary>
        /// Changes only the three frame images; the rank, stops and time backgrounds are left as
        /// they are.
        /// </summary>
        public void SetEvenRow()
        {
            leftImage.sprite = evenLeftImage;
            rightImage.sprite = evenRightImage;
            middleImage.sprite = evenMiddleImage;

            leftImage.color = evenColor;
            rightImage.color = evenColor;
            middleImage.color = evenColor;
        }

        /// <summary>
        /// Same three frame images as the even style, with the player sprites and color instead.
        /// </summary>
        public void SetPlayerRow()
        {
            leftImage.sprite = playerLeftImage;
            rightImage.sprite = playerRightImage;
            middleImage.sprite = playerMiddleImage;

            leftImage.color = playerColor;
            rightImage.color = playerColor;
            middleImage.color = playerColor;
        }

        /// <summary>
        /// Unlike the other two styles, this also swaps the time, stops and rank backgrounds, and
        /// those are not tinted.
        /// </summary>
        public void SetBestRow()
        {
            leftImage.sprite = bestLeftImage;
            rightImage.sprite = bestRightImage;
            middleImage.sprite = bestMiddleImage;
            
            timeBackgroundImage.sprite = statsBackground;
            stopsBackgroundImage.sprite = statsBackground;
            rankBackgroundImage.sprite = numberBackground;

            leftImage.color = bestColor;
            rightImage.color = bestColor;
            middleImage.color = bestColor;
        }
    }
}
