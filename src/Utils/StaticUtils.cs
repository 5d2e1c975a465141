using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Utils
{
    /// <summary>
    ///  This static class is used to store utils and otherwise unrelated functions.
    /// </summary>
    public static class StaticUtils
    {
        /// <summary>
        /// Smoothly rotates a transform to face a target direction over a given duration.
        /// </summary>
        /// <param name="transform">The transform to rotate.</param>
        /// <param name="targetDir">The target direction to face.</param>
        /// <param name="duration">The time in seconds to complete the rotation.</param>
        /// <returns></returns>
        public static IEnumerator RotateInDirection(Transform transform, Vector3 targetDir, float duration)
        {
            // All the tweens below share one pattern: a linear ratio from 0 to 1 over Time.time,
            // then a snap to the exact target because the last frame usually ends short of 1. A
            // duration of zero or less skips the loop and sets the target at once.
            var startTime = Time.time;
            var startRot = transform.rotation;
            // LookRotation expects a non-zero direction; a zero vector gives no usable rotation.
            var targetRot = Quaternion.LookRotation(targetDir);
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                transform.rotation = Quaternion.Slerp(startRot, targetRot, ratio);
                yield return null;
            }

            transform.rotation = targetRot;
        }

        /// <summary>
        /// Smoothly moves a transform to a target local position over a given duration.
        /// </summary>
        /// <param name="transform">The transform to move.</param>
        /// <param name="targetPos">The target local position.</param>
        /// <param name="duration">The time in seconds to complete the movement.</param>
        /// <returns></returns>
        public static IEnumerator MoveLocallyToPosition(Transform transform, Vector3 targetPos, float duration)
        {
            var startTime = Time.time;
            var startPos = transform.localPosition;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                transform.localPosition = Vector3.Lerp(startPos, targetPos, ratio);
                yield return null;
            }

            transform.localPosition = targetPos;
        }

        /// <summary>
        /// Smoothly rotates a transform to a target local rotation over a given duration.
        /// </summary>
        /// <param name="transform">The transform to rotate.</param>
        /// <param name="targetRot">The target local rotation.</param>
        /// <param name="duration">The time in seconds to complete the rotation.</param>
        /// <returns></returns>
        public static IEnumerator RotateLocallyToTargetRot(Transform transform, Quaternion targetRot, float duration)
        {
            var startTime = Time.time;
            var startRot = transform.localRotation;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                transform.localRotation = Quaternion.Slerp(startRot, targetRot, ratio);
                yield return null;
            }

            transform.localRotation = targetRot;
        }

        /// <summary>
        /// Smoothly changes the scale of a transform to a target local scale over a given duration.
        /// </summary>
        /// <param name="transform">The transform to scale.</param>
        /// <param name="targetScale">The target local scale.</param>
        /// <param name="duration">The time in seconds to complete the scaling.</param>
        /// <returns></returns>
        public static IEnumerator ChangeScale(Transform transform, Vector3 targetScale, float duration)
        {
            var startTime = Time.time;
            var startScale = transform.localScale;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                transform.localScale = Vector3.Lerp(startScale, targetScale, ratio);
                yield return null;
            }

            transform.localScale = targetScale;
        }

        /// <summary>
        /// Pops an alert icon in, pulses it for the given time and pops it out.
        /// </summary>
        public static IEnumerator PulseAlert(Transform alert, float duration)
        {
            alert.gameObject.SetActive(true);
            yield return ChangeScale(alert, Vector3.one, 0.35f);
            var endTime = Time.time + duration;
            while (Time.time < endTime)
            {
                yield return ChangeScale(alert, Vector3.one * 0.75f, 0.25f);
                yield return ChangeScale(alert, Vector3.one, 0.25f);
            }
            yield return ChangeScale(alert, Vector3.zero, 0.25f);
            alert.gameObject.SetActive(false);
        }

        /// <summary>
        /// Smoothly changes the color of a UI TMP text to a target color over a given duration.
        /// </summary>
        /// <param name="text">The text to transition.</param>
        /// <param name="targetColor">The target color.</param>
        /// <param name="duration">The time in seconds to complete the color transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeTMPColor(TMP_Text text, Color targetColor, float duration)
        {
            var startTime = Time.time;
            var startColor = text.color;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                text.color = Color.Lerp(startColor, targetColor, ratio);
                yield return null;
            }

            text.color = targetColor;
        }

        /// <summary>
        /// Smoothly changes the transparency of a list of renderers to a target value over a given duration.
        /// </summary>
        /// <param name="renderers">The list of renderers to transition.</param>
        /// <param name="targetTransparency">The target transparency.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <param name="originalColor">The original color of the renderers.</param>
        /// <returns></returns>
        public static IEnumerator ChangeRenderersTransparency(List<Renderer> renderers, float targetTransparency, float duration, Color originalColor)
        {
            var startTime = Time.time;
            // Only the alpha comes from the first renderer; the RGB always comes from
            // originalColor, so the colours are forced to originalColor during the fade. The first
            // entry must not be null, and the list must not be empty.
            var initialColor = new Color(originalColor.r, originalColor.g, originalColor.b, renderers[0].material.color.a);
            var targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, targetTransparency);
            // Accessing .material gives each renderer its own material instance instead of editing
            // the shared one.
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                foreach (var renderer in renderers)
                {
                    if (renderer != null)
                    {
                        renderer.material.color = Color.Lerp(initialColor, targetColor, ratio);
                    }
                }
                yield return null;
            }

            foreach (var renderer in renderers)
            {
                if (renderer != null)
                {
                    renderer.material.color = targetColor;
                }
            }
        }

        /// <summary>
        /// Smoothly changes the transparency of a list of particle system renderers to a target value over a given duration.
        /// </summary>
        /// <param name="particleSystemRenderers">The list of particle system renderers to transition.</param>
        /// <param name="targetTransparency">The target transparency.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeParticlesTransparency(List<ParticleSystemRenderer> particleSystemRenderers, float targetTransparency, float duration)
        {
            var startTime = Time.time;
            // Every particle renderer starts from the first one's colour, so differing colours are
            // all brought to that one.
            var originalColor = particleSystemRenderers[0].material.color;
            var targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, targetTransparency);
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                foreach (var ps in particleSystemRenderers)
                {
                    ps.material.color = Color.Lerp(originalColor, targetColor, ratio);
                }
                yield return null;
            }

            foreach (var ps in particleSystemRenderers)
            {
                ps.material.color = targetColor;
            }
        }

        /// <summary>
        /// Smoothly changes the color of a list of renderers to a target color over a given duration.
        /// </summary>
        /// <param name="renderers">The list of renderers to transition.</param>
        /// <param name="targetColor">The target color.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeRenderersColor(List<Renderer> renderers, Color targetColor, float duration)
        {
            var startTime = Time.time;
            var originalColor = Color.white;
            // A null list is allowed and just waits for the duration, but an empty list throws on
            // index 0.
            if (renderers != null)
            {
                originalColor = renderers[0].material.color;
            }

            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                if (renderers != null)
                {
                    foreach (var renderer in renderers)
                    {
                        if (renderer != null)
                        {
                            renderer.material.color = Color.Lerp(originalColor, targetColor, ratio);
                        }
                    }
                }
                yield return null;
            }

            if (renderers != null)
            {
                foreach (var renderer in renderers)
                {
                    if (renderer != null)
                    {
                        renderer.material.color = targetColor;
                    }
                }
            }
        }

        /// <summary>
        /// Smoothly changes the smoothness of a list of renderers to a target value over a given duration.
        /// </summary>
        /// <param name="renderers">The list of renderers to transition.</param>
        /// <param name="targetSmoothness">The target smoothness.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeRenderersSmoothness(List<Renderer> renderers, float targetSmoothness, float duration)
        {
            var startTime = Time.time;
            // Uses the "_Smoothness" shader property; a material without it has nothing to read or
            // write there.
            var originalSmoothness = renderers[0].material.GetFloat("_Smoothness");
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                foreach (var renderer in renderers)
                {
                    if (renderer != null)
                    {
                        renderer.material.SetFloat("_Smoothness", Mathf.Lerp(originalSmoothness, targetSmoothness, ratio));
                    }
                }
                yield return null;
            }

            foreach (var renderer in renderers)
            {
                if (renderer != null)
                {
                    renderer.material.SetFloat("_Smoothness", targetSmoothness);
                }
            }
        }

        /// <summary>
        /// Smoothly changes the opacity of a UI image to a target value over a given duration.
        /// </summary>
        /// <param name="image">The image to transition.</param>
        /// <param name="targetOpacity">The target opacity.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeImageOpacity(Image image, float targetOpacity, float duration) {
            var startTime = Time.time;
            var originalColor = image.color;
            var targetColor = new Color(image.color.r, image.color.g, image.color.b, targetOpacity);
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                image.color = Color.Lerp(originalColor, targetColor, ratio);
                yield return null;
            }

            image.color = targetColor;
        }

        /// <summary>
        /// Smoothly changes the color of a UI image to a target color over a given duration.
        /// </summary>
        /// <param name="image">The image to transition.</param>
        /// <param name="targetColor">The target color.</param>
        /// <param name="duration">The time in seconds to complete the transition.</param>
        /// <returns></returns>
        public static IEnumerator ChangeImageColor(Image image, Color targetColor, float duration)
        {
            var startTime = Time.time;
            var originalColor = image.color;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                image.color = Color.Lerp(originalColor, targetColor, ratio);
                yield return null;
            }

            image.color = targetColor;
        }


        /// <summary>
        /// Removes diacritics from a string and returns the resulting string. Used to make the game accessible.
        /// </summary>
        /// <param name="input">The string to remove diacritics from.</param>
        /// <returns>The input string without diacritics.</returns>
        public static string RemoveDiacritics(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // FormD splits accented letters into a base letter plus combining marks, and dropping
            // the NonSpacingMark characters then keeps only the base letters.
            var normalizedString = input.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            foreach (var c in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Used to randomize the audio pitch.
        /// </summary>
        /// <param name="audioSource"> The AudioSource to randomize. </param>
        /// <param name="minPitch"> The minimum pitch value. </param>
        /// <param name="maxPitch"> The maximum pitch value. </param>
        public static void RandomizeAudioPitch(AudioSource audioSource, float minPitch, float maxPitch)
        {
            // The float overload of Random.Range includes both ends.
            audioSource.pitch = Random.Range(minPitch, maxPitch);
        }
        
        /// <summary>
        /// Used to randomize the volume a bit.
        /// </summary>
        /// <param name="audioSource"> The AudioSource to randomize. </param>
        /// <param name="centerVolume"> The center volume to offset. </param>
        /// <param name="volumeRange"> The range to randomize. </param>
        public static void RandomizeAudioVolume(AudioSource audioSource, float centerVolume, float volumeRange)
        {
            // The result can fall outside 0 to 1; AudioSource clamps volume to that range.
            audioSource.volume = centerVolume + Random.Range(-volumeRange, volumeRange);
        }

        /// <summary>
        /// Used to gradually stop audio playback.
        /// </summary>
        /// <param name="audioSource"> The AudioSource to gradually stop. </param>
        /// <param name="duration"> The time in seconds to complete the transition. </param>
        /// <returns></returns>
        public static IEnumerator GraduallyStopAudio(AudioSource audioSource, float duration)
        {
            var startTime = Time.time;
            var startVolume = audioSource.volume;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                audioSource.volume = Mathf.Lerp(startVolume, 0, ratio);
                yield return null;
            }

            // The volume is put back after Stop so the next play starts at the original level.
            audioSource.Stop();
            audioSource.volume = startVolume;
        }

        /// <summary>
        /// Used to gradually start audio playback.
        /// </summary>
        /// <param name="audioSource"> The AudioSource to gradually start. </param>
        /// <param name="duration"> The time in seconds to complete the transition. </param>
        /// <returns></returns>
        public static IEnumerator GraduallyStartAudio(AudioSource audioSource, float duration)
        {
            var startTime = Time.time;
            // The current volume is taken as the level to fade up to, so it must not already be 0.
            var startVolume = audioSource.volume;
            audioSource.volume = 0;
            audioSource.Play();
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                audioSource.volume = Mathf.Lerp(0, startVolume, ratio);
                yield return null;
            }

            audioSource.volume = startVolume;
        }

        /// <summary>
        /// Gradually changes the AudioSource's volume to a target value.
        /// </summary>
        /// <param name="audioSource"> The AudioSource to transition. </param>
        /// <param name="targetVolume"> The target volume value. </param>
        /// <param name="duration"> The duration in seconds of the transition. </param>
        /// <returns></returns>
        public static IEnumerator GraduallyChangeAudioVolume(AudioSource audioSource, float targetVolume, float duration)
        {
            var startTime = Time.time;
            var startVolume = audioSource.volume;
            while (Time.time < startTime + duration)
            {
                var ratio = (Time.time - startTime) / duration;
                audioSource.volume = Mathf.Lerp(startVolume, targetVolume, ratio);
                yield return null;
            }

            audioSource.volume = targetVolume;
        }

        /// <summary>
        /// Creates a display string for an InputAction that is part of a composite binding.
        /// </summary>
        /// <param name="action"> The InputActionReference to create the display string for. </param>
        /// <param name="playerInput"> The PlayerInput component associated with the action. </param>
        /// <returns></returns>
        public static string MakeCompositeDisplayString(this InputActionReference action, PlayerInput playerInput)
        {
            var bindings = GetBindingsForControlScheme(action.action, playerInput.currentControlScheme);
            // Several bindings in the scheme are taken as composite parts, such as separate keys
            // for each direction, and their labels are joined. A single binding uses the action's
            // default label.
            if (bindings.Count > 1)
            {
                var displayString = "";
                // Iterate through all bindings of the action
                for (var i = 0; i < action.action.bindings.Count; i++)
                {
                    var binding = action.action.bindings[i];

                    // Check if it's a composite part belonging to the current control scheme
                    if (!binding.isComposite && binding.isPartOfComposite && bindings.Contains(binding))
                    {
                        // Get the display string for this binding
                        var bindingDisplayString = action.action.GetBindingDisplayString(i);
                        if (!string.IsNullOrEmpty(bindingDisplayString))
                        {
                            // Append it to the composite display string
                            displayString += bindingDisplayString;
                        }
                    }
                }
            
                // If we have any display strings, return the concatenated string
                if (!string.IsNullOrEmpty(displayString))
                    return displayString.Trim();
            }

            return action.action.GetBindingDisplayString();
        }

        /// <summary>
        /// Retrieves all bindings of an InputAction that belong to a specific control scheme.
        /// </summary>
        /// <param name="action"> The InputAction to get the bindings from. </param>
        /// <param name="controlScheme"> The control scheme to filter the bindings by. </param>
        /// <returns></returns>
        public static List<InputBinding> GetBindingsForControlScheme(this InputAction action, string controlScheme)
        {
            var bindings = new List<InputBinding>();

            // Iterate through all bindings
            foreach (var binding in action.bindings)
            {
                // Check if this binding belongs to the specified control scheme
                if (binding.groups.Contains(controlScheme) && !binding.isComposite)
                {
                    bindings.Add(binding);
                }
            }

            return bindings;
        }

        /// <summary>
        /// Checks if a vector position is inside a rect transform.
        /// </summary>
        /// <param name="position"> The position to check if it's inside the rect. </param>
        /// <param name="rectTransform"> The RectTransform to check against. </param>
        /// <returns> True if the position is inside the RectTransform, otherwise false. </returns>
        public static bool IsPositionInsideRectTransform(Vector2 position, RectTransform rectTransform)
        {
            // The null camera is right only for Screen Space Overlay canvases.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, position, null, out var localPoint);
            return rectTransform.rect.Contains(localPoint);
        }

        /// <summary>
        /// Gets the world space Rect of a RectTransform.
        /// </summary>
        /// <param name="rectTransform"> The RectTransform to get the world space Rect from. </param>
        /// <returns>The world space Rect of the RectTransform.</returns>
        public static Rect GetWorldRect(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so indices 0 and 2 are opposite corners. The Rect is axis-aligned and ignores
            // rotation.
            var bottomLeft = corners[0];
            var topRight = corners[2];
            return new Rect(
                bottomLeft.x,
                bottomLeft.y,
                topRight.x - bottomLeft.x,
                topRight.y - bottomLeft.y
            );
        }

        /// <summary>
        /// Clamps a position a rect transform to stay inside another rect transform.
        /// </summary>
        /// <param name="position"> The position of the RectTransform to clamp. </param>
        /// <param name="objRect"> The RectTransform of the object to clamp. </param>
        /// <param name="rect"> The RectTransform to clamp the object inside. </param>
        /// <returns></returns>
        public static Vector3 ClampToRect(Vector3 position, RectTransform objRect, RectTransform rect)
        {
            var objSize = objRect.rect.size;
            var rectSize = rect.rect.size;

            // Works in the anchoredPosition space of rect and treats both rects as centred on
            // their pivot, so it assumes a centred pivot. If obj is larger than rect, min exceeds
            // max and Mathf.Clamp returns the max.
            var minX = rect.anchoredPosition.x - rectSize.x / 2 + objSize.x / 2;
            var maxX = rect.anchoredPosition.x + rectSize.x / 2 - objSize.x / 2;

            var maxY = rect.anchoredPosition.y + rectSize.y / 2 - objSize.y / 2;
            var minY = rect.anchoredPosition.y - rectSize.y / 2 + objSize.y / 2;

            // Now clamp the position of your RectTransform so it doesn't leave the parent RectTransform's bounds
            var clampedX = Mathf.Clamp(position.x, minX, maxX);
            var clampedY = Mathf.Clamp(position.y, minY, maxY);

            return new Vector3(clampedX, clampedY,  position.z);
        }

        /// <summary>
        /// Checks if two RectTransforms intersect.
        /// </summary>
        /// <param name="rect1"> One of the two RectTransforms to check. </param>
        /// <param name="rect2"> The other RectTransform to check. </param>
        /// <returns> True if the RectTransforms intersect, otherwise false. </returns>
        public static bool RectsIntersect(RectTransform rect1, RectTransform rect2) {
            var corners1 = new Vector3[4];
            var corners2 = new Vector3[4];

            rect1.GetWorldCorners(corners1);
            rect2.GetWorldCorners(corners2);

            // Use a separating axis check on the edges of both rects for intersection
            if (!DoRectanglesOverlap(corners1, corners2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is a separating axis test for two possibly rotated rectangles. Two edge directions
        /// from each rectangle are enough, and if any one axis separates the projections, the
        /// rectangles do not overlap.
        /// </summary>
        private static bool DoRectanglesOverlap(Vector3[] corners1, Vector3[] corners2)
        {
            var edges = new Vector3[] 
            {
                GetEdge(corners1[0], corners1[1]), GetEdge(corners1[1], corners1[2]),
                GetEdge(corners2[0], corners2[1]), GetEdge(corners2[1], corners2[2])
            };

            foreach (var edge in edges)
            {
                if (!ProjectionsOverlap(edge, corners1, corners2))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ProjectionsOverlap(Vector3 axis, Vector3[] corners1, Vector3[] corners2) {
            ProjectCorners(axis, corners1, out var min1, out var max1);
            ProjectCorners(axis, corners2, out var min2, out var max2);

            // Touching edges count as overlapping.
            return min1 <= max2 && max1 >= min2;
        }

        private static void ProjectCorners(Vector3 axis, Vector3[] corners, out float min, out float max)
        {
            min = max = Vector3.Dot(corners[0], axis);
            for (var i = 1; i < corners.Length; i++)
            {
                var projection = Vector3.Dot(corners[i], axis);
                if (projection < min) min = projection;
                if (projection > max) max = projection;
            }
        }

        /// <summary>
        /// Normalising keeps the projections on one scale, and a zero-size rect gives a zero axis,
        /// which makes every projection overlap.
        /// </summary>
        private static Vector3 GetEdge(Vector3 a, Vector3 b) => (b - a).normalized;
    }
}
