/*
 * Main menu: stores a room token in PlayerPrefs under RoomToken and loads the Play scene; an empty
 * token stands for creating a room.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace App.Controller
{
    public class Menu : MonoBehaviour
    {
        public TMP_InputField tokenInput;
        public Button createButton;
        public Button joinButton;
        public Button quitButton;

        // Start is called before the first frame update
        void Start()
        {
            tokenInput.onValueChanged.AddListener(ValidateInput);
            createButton.onClick.AddListener(CreateClicked);
            joinButton.onClick.AddListener(JoinClicked);
            quitButton.onClick.AddListener(QuitClicked);
        }

        private void ValidateInput(string input)
        {
            // Any text that does not parse as an int loses its last character, so letters are
            // dropped as typed; digit strings past int range, such as 2147483648, fail too.
            if (!string.IsNullOrEmpty(input) && !int.TryParse(input, out _))
            {
                tokenInput.text = tokenInput.text.Substring(0, tokenInput.text.Length - 1);
            }
        }

        private void JoinClicked()
        {
            if (this.tokenInput.text != "")
            {
                var roomToken = this.tokenInput.text;
                PlayerPrefs.SetString("RoomToken", roomToken);
                SceneManager.LoadScene("Play");
            }
        }

        private void CreateClicked()
        {
            // Join never stores an empty token, so the empty string tells the Play scene to create
            // a new room.
            PlayerPrefs.SetString("RoomToken", "");
            SceneManager.LoadScene("Play");
        }
        
        private void QuitClicked()
        {
            Application.Quit();
        }
    }
}
