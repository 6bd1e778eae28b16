/*
 * Returns the player to the Menu scene on button click, blanking the saved room token so the next
 * Room.Start creates a new room.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace App.Controller
{
    public class EndController : MonoBehaviour
    {
        public Button homeButton;
        
        void Start()
        {
            homeButton.onClick.AddListener(HomeClicked);
        }

        private static void HomeClicked()
        {
            PlayerPrefs.SetString("RoomToken", "");
            SceneManager.LoadScene("Menu");
        }
    }
}
