using UnityEngine;

namespace App.Services
{
    public static class Auth
    {
        /**<summary>
         * Crée un device sur le backend et garde son token dans PlayerPrefs "DeviceToken", envoyé ensuite par chaque requête
         * </summary>
         */
        public static async void CreateDevice()
        {
            var requestReturned = await Request.PostDevice();
            if (requestReturned.success)
            {
                PlayerPrefs.SetString("DeviceToken", requestReturned.content["token"].ToString());
            }
        }
    }
}
