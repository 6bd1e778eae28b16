using System;
using UnityEngine;

namespace App.Utils
{
    public static class Calculation
    {
        public static double GetDistance(float xA, float yA, float xB, float yB)
        {
            return Math.Sqrt(Math.Pow(xB - xA, 2) + Math.Pow(yB - yA, 2));
        }

        /**<summary>
         * Avance le GameObject vers (x, y) à la vitesse donnée (unités par seconde) et renvoie sa nouvelle position
         * </summary>
         */
        public static Vector2 Move(GameObject gameObject, float x, float y, float speed)
        {
            gameObject.transform.position = Vector2.MoveTowards(gameObject.transform.position, new Vector2(x, y), speed * Time.deltaTime);
            return gameObject.transform.position;
        }
    }
}
