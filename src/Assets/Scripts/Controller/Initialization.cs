using App.Services;
using UnityEngine;

namespace App.Controller
{
    /**
     * <summary>Met l'environnement en prod ou en dev et créé un device si il n'en existe pas encore, le but est de récupérer le token associé
     * </summary>
     */
    public class Initialization : MonoBehaviour
    {
        private const string Mode = "dev";

        /**<summary>
         * On défini l'environement, si le user n'a pas de DeviceToken on lui en crée un
         * </summary>
         */
        void Start()
        {
            // This is written on every launch; Room.OnApplicationQuit sends its disconnect request
            // only when this value is "prod".
            PlayerPrefs.SetString("Mode", Mode);
            // A device is created only when no DeviceToken is stored, so later launches keep the
            // existing token.
            if (!PlayerPrefs.HasKey("DeviceToken"))
            {
                Auth.CreateDevice();   
            }
        }
    }
}
