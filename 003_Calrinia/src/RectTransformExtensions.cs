/*
 * Sets one edge inset of a stretched RectTransform at a time and keeps the other component of that
 * offset. Right and top are negated because offsetMax is measured outward from the upper anchors.
 */
using UnityEngine;

    public static class RectTransformExtensions
    {
        public static void SetLeft(this RectTransform rt, float left)
        {
            rt.offsetMin = new Vector2(left, rt.offsetMin.y);
        }

        public static void SetRight(this RectTransform rt, float right)
        {
            // For example, SetRight(rt, 10) sets offsetMax.x to -10, which moves the right edge 10
            // units inside its anchor.
            rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
        }

        public static void SetTop(this RectTransform rt, float top)
        {
            rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
        }

        public static void SetBottom(this RectTransform rt, float bottom)
        {
            rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
        }
    }
