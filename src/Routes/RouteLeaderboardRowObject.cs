/*
 * Displays one leaderboard row: rank, name, score as a percentage and a grade sprite. After
 * initialization the caller applies at most one of three visual styles: even, player or best.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Routes
{
    public class RouteLeaderboardRowObject : MonoBehaviour
    {
        [SerializeField] private TMP_Text rankTMP;
        [SerializeField] private TMP_Text nameTMP;
        [SerializeField] private TMP_Text scoreTMP;
        
        [SerializeField] private Image noteImage;
        [SerializeField] private Image leftImage;
        [SerializeField] private Image rightImage;
        [SerializeField] private Image middleImage;
        [SerializeField] private Image scoreBackgroundImage;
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
        /// The score is shown as its integer followed by a percent sign, so 87 becomes "87%".
        /// noteSprite is assigned as given, including null.
        /// </summary>
        public void InitializeRowObject(int rank, string name, int score, Sprite noteSprite)
        {
            rankTMP.text = rank.ToString();
            nameTMP.text = name;
            scoreTMP.text = score.ToString() + "%";

            noteImage.sprite = noteSprite;
        }

        /// <summary>
        /// The style setters only overwrite sprites and colors and never restore the prefab's
        /// values, so applying two of them leaves the last one's look. A row that gets none keeps
        /// the prefab's appearance.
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
        /// Unlike the even and player styles, the best style also replaces the score and rank
        /// background sprites.
        /// </summary>
        public void SetBestRow()
        {
            leftImage.sprite = bestLeftImage;
            rightImage.sprite = bestRightImage;
            middleImage.sprite = bestMiddleImage;
            
            scoreBackgroundImage.sprite = statsBackground;
            rankBackgroundImage.sprite = numberBackground;

            leftImage.color = bestColor;
            rightImage.color = bestColor;
            middleImage.color = bestColor;
        }
    }
}
