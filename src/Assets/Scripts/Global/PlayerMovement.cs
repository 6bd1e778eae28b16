using UnityEngine;
using App.Global;
using App.Utils;

namespace App.Global
{
    public class PlayerMovement : MonoBehaviour
    {
        public float moveSpeed = 3f; // Vitesse de déplacement
        public float delayBeforeSend = 1f; // Délai avant l'envoi (en secondes)
        /// <summary>
        /// Copied from the transform once at Start; after that the transform follows this value and
        /// outside changes to it are overwritten.
        /// </summary>
        private Vector2 _position; // Position actuelle du joueur
        public Room room;

        private float _timeSinceLastMovement = 0f; // Temps écoulé depuis le dernier mouvement
        private bool _wasMovingLastFrame = false;  // Vérifie si le joueur bougeait précédemment

        public void SetRoom(Room val)
        {
            this.room = val;
        }

        void Start()
        {
            // Initialiser la position au début
            _position = transform.position;
        }

        void Update()
        {
            // Nothing happens until a room is assigned.
            if (room == null)
            {
                return;
            }

            var participation = room.GetMyParticipation();

            // Capture des entrées du clavier
            bool hasMoved = false;
            Vector2 moveDirection = Vector2.zero;

            // For opposite keys the later check wins: S beats W and D beats A. Diagonals are not
            // normalized, so diagonal speed is about 1.41 times moveSpeed.
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                moveDirection.y = 1; // Haut
                hasMoved = true;
            }
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                moveDirection.y = -1; // Bas
                hasMoved = true;
            }
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                moveDirection.x = -1; // Gauche
                hasMoved = true;
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                moveDirection.x = 1; // Droite
                hasMoved = true;
            }

            // P throws whether or not the player is moving.
            if (Input.GetKeyDown(KeyCode.P))
            {
                participation.Person.ThrowRightHandItem();
            }

            // Si le joueur se déplace
            if (hasMoved)
            {
                _timeSinceLastMovement = 0f; // Réinitialiser le timer
                _wasMovingLastFrame = true;

                // With moveSpeed 3 and deltaTime 0.02 this moves 0.06 units per axis.
                Vector2 newPosition = _position + moveDirection * (moveSpeed * Time.deltaTime);

                // Only the destination point is tested. A blocked move leaves the position
                // unchanged, but the timer was still reset above.
                if (MapMatrix.CanIGoThere(newPosition.x, newPosition.y))
                {
                    _position = newPosition;

                    participation.Person.X = _position.x;
                    participation.Person.Y = _position.y;
                    // Pushed to Data before sending so the server gets the new coordinates.
                    participation.PushPersonToData();

                    // Envoyer les données au serveur
                    room.SendParticipationData(true);

                    // Mise à jour de la position
                    transform.position = _position;

                    // Interactions are checked only after a move that succeeded.
                    CheckActionsNearby();
                }

            }
            else if (_wasMovingLastFrame)
            {
                // Si le joueur vient de s'arrêter
                _timeSinceLastMovement += Time.deltaTime;

                // Si le délai est atteint, envoyer isMoving = false
                if (_timeSinceLastMovement >= delayBeforeSend)
                {
                    // Sent once, delayBeforeSend seconds after the last movement key; that is one
                    // second by default.
                    room.SendParticipationData(false);
                    _wasMovingLastFrame = false; // Réinitialisation de l'état
                }
            }
        }

        private void CheckActionsNearby()
        {
            Participation participation = this.room.GetMyParticipation();

            // Only OneTime-triggered objects are checked here.
            var list = MakeList.MakePositionedList(TriggerType.OneTime);

            foreach (var item in list)
            {
                item.CheckAndInteract(participation);
            }

            // The Finished flag ensures SendFinish goes out at most once per participation.
            if(Room.Instance.Game.IsFinished(participation.Person) &&  !participation.Finished)
            {
                Room.Instance.SendFinish();
                participation.Finished= true;
                
            }
        }
    }
}
