/*
 * Card item that can flash to invalidColor and back, and can show a canvas when it is rejected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Passengers.Items.Card
{
    public class CardUnit : PassengerItem
    {
        [SerializeField] private Color invalidColor;
        [SerializeField] private float invalidColorToTarget;
        [SerializeField] private float invalidColorToOriginal;

        [SerializeField] private GameObject invalidCanvas;

        public IEnumerator ChangeColorOnInvalid()
        {
            // Only the tint toward invalidColor is waited on. The return to white is started
            // without a yield, so a caller yielding on this coroutine resumes while the card is
            // still fading back.
            yield return StartCoroutine(
                StaticUtils.ChangeRenderersColor(new List<Renderer> { itemRenderer }, invalidColor,
                    invalidColorToTarget)
            );
            StartCoroutine(
                StaticUtils.ChangeRenderersColor(new List<Renderer> { itemRenderer }, Color.white,
                    invalidColorToOriginal)
            );
        }

        public void ShowInvalidCanvas()
        {
            invalidCanvas.SetActive(true);
        }
    }
}
