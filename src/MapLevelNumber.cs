/*
 * Shows a number with sprite digits and shifts the container left by OffsetMultiplier for each
 * digit past the first. InitNumber draws only once; UpdateNumber clears the guard so the number
 * can be redrawn. Digit renderers beyond the number's length are hidden.
 */
using System;
using UnityEngine;

public class MapLevelNumber : MonoBehaviour
{
    public SpriteRenderer[] Digits;
    public Sprite[] DigitSprites;

    public float OffsetMultiplier = 0.23f;
    /// <summary>
    /// When true, the shift is applied relative to the position captured in Awake; when false,
    /// relative to the parent's origin.
    /// </summary>
    public bool KeepStartPosition;

    private bool _initialized;

    private Vector3 _startPosition;

    public void Awake()
    {
        _initialized = false;
        _startPosition = transform.localPosition;
    }

    public void InitNumber(int level)
    {
        // Repeat calls do nothing until UpdateNumber resets this flag.
        if (!_initialized)
        {
            string levelString = level.ToString();

            int length = levelString.Length;
            // Example: 12 has length 2, so the shift is 0.23 × 1 = 0.23 to the left. Digits[0]
            // gets sprite 1 and Digits[1] gets sprite 2.
            float offsetMultiplier = (OffsetMultiplier * (length - 1));
            if (KeepStartPosition)
            {
                gameObject.transform.localPosition = _startPosition + new Vector3(-offsetMultiplier, 0f, 0f);
            }
            else
            {
                gameObject.transform.localPosition = new Vector3(-offsetMultiplier, 0f, 0f);
            }

            int i = 0;
            foreach (SpriteRenderer digit in Digits)
            {
                bool active = i < length;
                digit.gameObject.SetActive(active);
                if (active)
                {
                    // Each character's numeric value indexes DigitSprites, so the number must be
                    // non-negative and the sprites ordered 0 to 9.
                    digit.sprite = DigitSprites[(int)Char.GetNumericValue(levelString[i])];
                }

                i++;
            }

            _initialized = true;
        }
    }

    public void UpdateNumber(int level)
    {
        _initialized = false;
        
        InitNumber(level);
    }
}
