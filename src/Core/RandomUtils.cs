/*
 * Shares one System.Random among all callers, with small helpers for signs, directions and the
 * visible size of an orthographic camera.
 */
using System;
using UnityEngine;

namespace Core
{
    public class RandomUtils
    {
        private static System.Random s_random = new System.Random();

        public static System.Random GetRandom()
        {
            return s_random;
        }

        public static int RandomSign()
        {
            // Next(-10, 10) yields -10..9, so ten of the twenty values give -1.
            return s_random.Next(-10, 10) < 0 ? -1 : 1;
        }

        public static int RandomDirection()
        {
            // The upper bound is exclusive, so this returns -1, 0 or 1.
            return s_random.Next(-1, 2);
        }

        public static Vector2 GetCameraWorldSize(Camera camera)
        {
            // Uses the screen's aspect, not the camera's: orthographic size 5 on a 1920x1080
            // screen gives 10 by about 17.78 world units.
            var aspect = (float)Screen.width / Screen.height;
            var height = camera.orthographicSize * 2f;
            var width = height * aspect;
            return new Vector2(width, height);
        }
    }
}
