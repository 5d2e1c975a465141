/*
 * Fills one rule display. SetRule sets the localized name and description, the icon and an
 * optional number. Enabling the object starts a coroutine that later rewrites the description from
 * its green-marked part, using the number that SetRule stored.
 */
using System.Collections;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SuddenRules
{
	public class SuddenRuleUI : MonoBehaviour
	{
		[SerializeField]
		private LocalizationManagerSocket localizationManagerSocket;
	
		[SerializeField]
		private Image icon;

		private RectTransform _iconRectTransform;

		[SerializeField]
		private LocalizeStringEvent nameLocalizeEvent;

		[SerializeField]
		private LocalizeStringEvent descriptionLocalizeEvent;

		[SerializeField]
		private TMP_Text descriptionTMP;

		[SerializeField]
		private TMP_Text ruleNumber;

		private string _ruleNumber;

		private void OnEnable()
		{
			StartCoroutine(EnhanceSuddenRuleUIDescription());
		}

		/// <summary>
		/// The number is placed at fractions of the icon's rect: a 100 by 80 icon with
		/// NumberFractionPosition (0.5, 0.25) puts it at (50, 20). A null number leaves the number
		/// text untouched.
		/// </summary>
		public void SetRule(Rules.SuddenRule rule)
		{
			_iconRectTransform = icon.GetComponent<RectTransform>();
			nameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetSuddenRulesString(rule.NameKey);
			descriptionLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetSuddenRulesString(rule.DescriptionKey);
			icon.sprite = rule.RuleIcon;
			_ruleNumber = rule.TryGetNumber();
			if (_ruleNumber != null)
			{
				ruleNumber.gameObject.SetActive(true);
				ruleNumber.text = rule.TryGetNumberString();
				ruleNumber.transform.localPosition = new Vector3(_iconRectTransform.rect.width * rule.NumberFractionPosition.x, _iconRectTransform.rect.height * rule.NumberFractionPosition.y, 0f);
			}
		}

		/// <summary>
		/// Waits before reading, so a SetRule call in the same frame as enabling is still picked
		/// up. Adding 13, the length of "&lt;color=green&gt;", turns a missing tag into 12, which
		/// fails the check. Only the text between that tag and the first "&lt;/color&gt;" is kept,
		/// with {0} filled: "Fare &lt;color=green&gt;{0}%&lt;/color&gt;" with "20" becomes "20%".
		/// Otherwise the description is cleared.
		/// </summary>
		public IEnumerator EnhanceSuddenRuleUIDescription()
		{
			yield return new WaitForSeconds(0f);
			string text = descriptionTMP.text;
			int formatStart = text.IndexOf("<color=green>") + "<color=green>".Length;
			int formatEnd = text.IndexOf("</color>");
			if (formatStart >= 13 && formatEnd > formatStart)
			{
				string format = text.Substring(formatStart, formatEnd - formatStart);
				descriptionTMP.text = string.Format(format, _ruleNumber);
			}
			else
			{
				descriptionTMP.text = string.Empty;
			}
		}
	}
}
