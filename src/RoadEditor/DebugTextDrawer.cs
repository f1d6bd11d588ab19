/*
 * Draws text as line-segment glyphs with Debug.DrawLine, laid out in the X–Z plane with each glyph
 * extending toward negative Z. DrawCharOnPos offsets each character along X and picks which of
 * fourteen numbered segments to draw. DrawChar then turns those numbers into lines between anchor
 * points of a two-row grid. Debug.DrawLine lines last one frame, so Update redraws the text field
 * at the object's position every frame, in edit mode as well as in play mode.
 */
using UnityEngine;

    [ExecuteInEditMode]
    public class DebugTextDrawer : MonoBehaviour
    {
        /// <summary>
        /// Glyph width and the height of each of its two rows, so a capital is size wide and twice
        /// size tall.
        /// </summary>
        public float size = 0.2f;
        public string text = "Hello World 123A";
        public Color color = Color.red;

        void Update()
        {
            for (int i = 0; i < text.Length; i++)
            {
                DrawCharOnPos(transform.position, text[i], i);
            }
        }

        /// <summary>
        /// Uses the component's size and colour; the lines vanish after one frame unless this is
        /// called every frame.
        /// </summary>
        public void DrawTextAtPosition(string text, Vector3 position)
        {
            for (int i = 0; i < text.Length; i++)
            {
                DrawCharOnPos(position, text[i], i);
            }
        }

        private void DrawCharOnPos(Vector3 corner, char c, int pos)
        {
            // The advance is 1.5 × size per character, e.g. size 0.2 puts character index 2 at x +
            // 0.6.
            corner.x = corner.x + pos * (size + size / 2f);

            // only letters have a small variant
            bool small = c >= 'a' && c <= 'z';

            // Letters map case-insensitively; a character with no case here, such as a space,
            // draws nothing but still takes its slot.
            switch (char.ToUpperInvariant(c))
            {
                // Example: 'A' draws segment 1 (the top bar), 2 and 3 (the left side), 5 and 6
                // (the right side), and 13 and 14 (both halves of the middle bar).
                case 'A': DrawChar(corner, small, 1, 2, 3, 5, 6, 13, 14); break;
                case 'B': DrawChar(corner, small, 1, 4, 5, 6, 11, 12, 14); break;
                case 'C': DrawChar(corner, small, 1, 2, 3, 4); break;
                case 'D': DrawChar(corner, small, 1, 4, 5, 6, 11, 12); break;
                case 'E': DrawChar(corner, small, 1, 2, 3, 4, 13, 14); break;
                case 'F': DrawChar(corner, small, 1, 2, 3, 13); break;
                case 'G': DrawChar(corner, small, 1, 2, 3, 4, 5, 14); break;
                case 'H': DrawChar(corner, small, 2, 3, 5, 6, 13, 14); break;
                case 'I': DrawChar(corner, small, 1, 4, 11, 12); break;
                case 'J': DrawChar(corner, small, 4, 5, 6); break;
                case 'K': DrawChar(corner, small, 2, 3, 7, 10, 13); break;
                case 'L': DrawChar(corner, small, 2, 3, 4); break;
                case 'M': DrawChar(corner, small, 2, 3, 5, 6, 7, 8); break;
                case 'N': DrawChar(corner, small, 2, 3, 5, 6, 8, 10); break;
                case 'O': DrawChar(corner, small, 1, 2, 3, 4, 5, 6); break;
                case 'P': DrawChar(corner, small, 1, 2, 3, 6, 13, 14); break;
                case 'Q': DrawChar(corner, small, 1, 2, 3, 4, 5, 6, 10); break;
                case 'R': DrawChar(corner, small, 1, 2, 3, 6, 10, 13, 14); break;
                case 'S': DrawChar(corner, small, 1, 2, 4, 5, 13, 14); break;
                case 'T': DrawChar(corner, small, 1, 11, 12); break;
                case 'U': DrawChar(corner, small, 2, 3, 4, 5, 6); break;
                case 'V': DrawChar(corner, small, 2, 3, 7, 9); break;
                case 'W': DrawChar(corner, small, 2, 3, 5, 6, 9, 10); break;
                case 'X': DrawChar(corner, small, 7, 8, 9, 10); break;
                case 'Y': DrawChar(corner, small, 7, 8, 12); break;
                case 'Z': DrawChar(corner, small, 1, 4, 7, 9); break;
                case '1': DrawChar(corner, false, 5, 6); break;
                case '2': DrawChar(corner, false, 1, 3, 4, 6, 13, 14); break;
                case '3': DrawChar(corner, false, 1, 4, 5, 6, 13, 14); break;
                case '4': DrawChar(corner, false, 2, 5, 6, 13, 14); break;
                case '5': DrawChar(corner, false, 1, 2, 4, 5, 13, 14); break;
                case '6': DrawChar(corner, false, 1, 2, 3, 4, 5, 13, 14); break;
                case '7': DrawChar(corner, false, 1, 5, 6); break;
                case '8': DrawChar(corner, false, 1, 2, 3, 4, 5, 6, 13, 14); break;
                case '9': DrawChar(corner, false, 1, 2, 4, 5, 6, 13, 14); break;
                case '0': DrawChar(corner, false, 1, 2, 3, 4, 5, 6, 8, 10); break;
            }
        }

        private void DrawChar(Vector3 p, bool smallLetter, params int[] nums)
        {
            float charSize = size;
            if (smallLetter)
            {
                // A small letter is half size and shifted down by one full size, so it fills the
                // capital's lower row: with size 0.2 it spans 0.2 to 0.4 below the top.
                charSize *= 0.5f;
                p -= Vector3.forward * size;
            }

            // anchor points of the segment grid
            Vector3 topRight = p + Vector3.right * charSize;
            Vector3 middleLeft = p - Vector3.forward * charSize;
            Vector3 middleRight = p - Vector3.forward * charSize + Vector3.right * charSize;
            Vector3 bottomLeft = p - Vector3.forward * charSize * 2f;
            Vector3 bottomRight = bottomLeft + Vector3.right * charSize;
            Vector3 center = p + Vector3.right * (charSize / 2f) - Vector3.forward * charSize;
            Vector3 topCenter = p + Vector3.right * (charSize / 2f);

            if (HasSegment(nums, 1)) DrawLine(p, topRight);
            if (HasSegment(nums, 2)) DrawLine(p, middleLeft);
            if (HasSegment(nums, 3)) DrawLine(middleLeft, bottomLeft);
            if (HasSegment(nums, 4)) DrawLine(bottomLeft, bottomRight);
            if (HasSegment(nums, 5)) DrawLine(bottomRight, middleRight);
            if (HasSegment(nums, 6)) DrawLine(middleRight, topRight);
            if (HasSegment(nums, 7)) DrawLine(topRight, center);
            if (HasSegment(nums, 8)) DrawLine(center, p);
            if (HasSegment(nums, 9)) DrawLine(bottomLeft, center);
            if (HasSegment(nums, 10)) DrawLine(bottomRight, center);
            if (HasSegment(nums, 11)) DrawLine(topCenter, center);
            if (HasSegment(nums, 12)) DrawLine(center, center - Vector3.forward * charSize);
            if (HasSegment(nums, 13)) DrawLine(middleLeft, center);
            if (HasSegment(nums, 14)) DrawLine(middleRight, center);
        }

        private static bool HasSegment(int[] nums, int segment)
        {
            // A linear search of the short segment list, so order and duplicates in nums do not
            // matter.
            return System.Array.IndexOf(nums, segment) >= 0;
        }

        private void DrawLine(Vector3 p1, Vector3 p2)
        {
            Debug.DrawLine(p1, p2, color);
        }
    }
