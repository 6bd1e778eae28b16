using App.Buildings;
using App.Creatures;
using App.Games;
using App.Global;
using App.Items;
using App.Items.Potions;
using App.Services;
using App.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

namespace App.Global
{
    /**
     * <summary>Room représente un salon, donc une partie. Le but est de connecter les utilisateurs entre eux
     *  pour jouer ensemble.<br/>
     *  Chaque manifestation d'un utilisateur est représentée par un joueur (Participation)</summary>
     */
    public class Room : MonoBehaviour
    {
        /// <summary>Permet d'accèder aux tiles mises en place dans Unity</summary>
        public Tilemap tileMap;
        /// <summary>Garde en mémoire les différentes participations des utilisateurs connectés à la partie</summary>
        public List<Participation> participations;
        /// <summary>Garde la réference de la caméra</summary>
        public CinemachineCamera cinemachineCamera;
        /// <summary>Service de connexion à Pusher</summary>
        private PusherService _pusherService;
        
        /// <summary>Permet de garder en mémoire les Actions à jouer depuis le Thread Pusher pour éxcécuter le code dans le thread Unity</summary>
        public ConcurrentQueue<Action> ActionsQueue = new();
        /**<summary>Défini l'état du chargement de la room
         * Si l'utilisateur est le premier, la Room appelera l'API pour créer la Room.<br/>
         * On enchaînera avec la connexion à cette Room<br/>
         * Une fois connecté on s'abonnera aux événements<br/>
         * Au lancement de la boucle des actions on passera isLoaded à True
         * </summary>
         */
        public bool isLoaded;
        /// <summary>Singleton</summary>
        public static Room Instance { get; set; }
        /// <summary>Identifiant de la Room</summary>
        public int id;
        /// <summary>Identifiant de la Participation de l'utilisateur</summary>
        public int myParticipationId;
        /// <summary>Jeu qui est lancé sur cette Room</summary>
        public Game Game;
        /// <summary>Texte d'affichage des points de vie dans le HUD</summary>
        public TMP_Text lifeText;
        /// <summary>Texte du token dans l'interface/HUD</summary>
        public TMP_Text tokenText;
        
        
        /**<summary>
         * On créé le singleton si il n'existe pas encore et on empêche la destriction 
         * </summary>
         */
        private void Awake()
        {
            // The first Room survives scene loads. A Room found in a later scene destroys its own
            // GameObject so the first one keeps its state.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        /**<summary>
         * On met le chargement à False<br/>
         * Si le token est vide on crée la room sinon on connecte l'utilisateur à la room<br/>
         * </summary>
         */
        private async void Start()
        {
            isLoaded = false;
            // The token is read and then deleted, so reaching this scene again without a new token
            // creates a room.
            var token = PlayerPrefs.GetString("RoomToken");
            PlayerPrefs.DeleteKey("RoomToken");

            // Prefabs and the map matrix must be loaded before any Clone call in ConnectToRoom or
            // in queued actions.
            PrefabLoader.LoadAllPrefabs();
            MapMatrix.GenerateMatrix(tileMap);
            
            // An empty token means this client hosts: it builds Level1 locally and sends it as the
            // room's initial data.
            if (token != "")
            {
                // int.Parse throws on a token that is not numeric.
                await ConnectToRoom(int.Parse(token));  
            }
            else
            {
                // Game must be set before CreateRoom, because CreateRoom serializes it.
                Game = new Level1();
                var roomToken = await CreateRoom();

                await ConnectToRoom(roomToken);
            }
        }

        /**<summary>
         * Requête API pour créer une room, on renvoi le token de la room
         * </summary>
         * <returns>Token du salon</returns>
         * <exception cref="Exception"></exception>
         */
        private async Task<int> CreateRoom()
        {
            var requestReturned = await Request.Post(new JObject
            {
                ["data"] = JObject.FromObject(Game)
            }, "/api/rooms");
            if (requestReturned.success)
            {
                return requestReturned.content["token"].ToObject<int>();
            }

            throw new Exception("Erreur lors de la création de la Room.");
        }

        /**<summary>
         * On appelle l'API pour se connecter à la Room avec le token<br/>
         * On sauvegarde le token de la Room & de la Participation<br/>
         * On met à jour les données contenu dans le Jeu<br/>
         * On crée une nouvelle Participation à partir des data reçues par l'API<br/>
         * On souscrit aux événements
         * </summary>
         * <param name="token">Le token du salon permettant d'accèder au salon</param>
         */
        private async Task ConnectToRoom(int token)
        {
            tokenText.text = "Token : " + token;

            // Every joining player starts at (-20, 12) with 100 life and no item, matching the
            // Level1 spawn.
            var person = JObject.Parse(JsonConvert.SerializeObject(new Person(-20f, 12f, 100, null), Formatting.Indented));
            var requestReturned = await Request.Post(new JObject
            {
                ["roomToken"] = token,
                ["data"] = new JObject
                {
                    { "Finished", false },
                    { "Person", person }
                }
            }, "/api/participations");
            
            if (requestReturned.success)
            {
                id = requestReturned.content["room"]["id"].ToObject<int>();
                myParticipationId = requestReturned.content["id"].ToObject<int>();
                
                // UpdateGame only queues the rebuild, so Game is replaced during the next Update.
                UpdateGame(requestReturned.content["room"]["data"].ToObject<JObject>());
                // The same room JSON is read a second time to get its Participations list.
                var roomDataContent = JsonConvert.DeserializeObject<ParticipationCollection>(requestReturned.content["room"].ToString());
    
                participations = new List<Participation>();
                foreach (var participation in roomDataContent.Participations)
                {
                    // Every player, including this one, gets a prefab; only our own participation
                    // gets the camera and PlayerMovement.
                    participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
                    if (participation.Id == myParticipationId)
                    {
                        FixCameraOnParticipation(participation);
                    }
                    participations.Add(participation);
                }

                // isLoaded is set last, so Update does not call GetMyParticipation before
                // participations and Pusher are ready.
                await SubscribePusherEvents();
                isLoaded = true;
            }
            else
            {
                Destroy(Instance);
                SceneManager.LoadScene("Menu");
            }
        }
        
        /**<summary>
         * Subscribe aux événements sur le channel de la room
         * </summary>
         */
        private async Task SubscribePusherEvents()
        {
            // Every client in a room uses the channel named after the room id and binds the same
            // events.
            _pusherService = new PusherService($"channel-room-{id}");
            await _pusherService.Initialize();
            _pusherService.BindEvent("event-room", ReceivePusherMessageRoom);
            _pusherService.BindEvent("event-newParticipation",  ReceivePusherMessageNewParticipation);
            _pusherService.BindEvent("event-participation",  ReceivePusherMessageParticipation);
            _pusherService.BindEvent("event-disconnect",  ReceivePusherMessageDisconnect);
            _pusherService.BindEvent("event-finished",  ReceivePusherMessageFinished);
            _pusherService.BindEvent("event-wolf",  ReceivePusherMessageWolf);
        }

        /**<summary>
         * Parcoure la liste des participations et retourne l'index correspondant à l'id passé en argument
         * </summary>
         */
        public int GetIndexOfPlayer(int playerId)
        {
            // This is a linear scan that throws, rather than returning -1, when no participation
            // has the id.
            var index = 0;
            foreach (var participation in participations)
            {
                if (participation.Id == playerId)
                {
                    return index;
                }

                index++;
            }

            throw new Exception($"Aucun Participation de possède l'Id {playerId}");
        }

        /**<summary>
         * Envoi un message sur Pusher, si le message est restreint il ne sera pas envoyé à l'utilisateur
         * </summary>
         * <param name="message">Message à envoyer</param>
         * <param name="isRestricted">Si le message est restreint</param>
         */
        public void SendPusherMessage(JObject message, bool isRestricted)
        {
            _pusherService.OnPusherSended(message, isRestricted);
        }

        /**<summary>
         * Reçoit un message pour l'événement Room, cela va mettre à jour le jeu
         * </summary>
         * <param name="message">Message reçu</param>
         */
        private void ReceivePusherMessageRoom(JObject message)
        {
            UpdateGame(message);
        }

        /**<summary>
         * Reçoit un message pour l'événement Nouvelle Participation, cela va ajouter la nouvelle participation dans la liste & l'instancier
         * </summary>
         * <param name="message">Message reçu</param>
         */
        private void ReceivePusherMessageNewParticipation(JObject message)
        {
            // Pusher calls this on its own thread, so object creation and changes to the list go
            // through ActionsQueue to run in Update.
            var newParticipation = message.ToObject<Participation>();

            ActionsQueue.Enqueue(() =>
            {
                newParticipation.Person.GameObject =
                    PrefabLoader.Clone(newParticipation.Person.GetAssociatePrefab(), newParticipation.Person.X, newParticipation.Person.Y);
                participations.Add(newParticipation);
            });
            
        }

        /**<summary>
         * Reçoit un message pour l'événement Participation, on met à jour le joueur correspondant à celui reçu<br/>
         * Cela va également changer le GameObject et changer la position en gardant les traces pour la mouvement
         * </summary>
         * <param name="message">Message reçu</param>
         */
        private void ReceivePusherMessageParticipation(JObject message)
        {
            var activeParticipation = message.ToObject<Participation>();

            // Our own echoed updates are ignored, because local state is already current.
            if (activeParticipation.Id != myParticipationId)
            {
                ActionsQueue.Enqueue(() =>
                {
                    int playerIndex = GetIndexOfPlayer(activeParticipation.Id);

                    // A different prefab means the held item changed: the object is replaced and
                    // snaps to the received position.
                    if (participations[playerIndex].Person.GetAssociatePrefab() != activeParticipation.Person.GetAssociatePrefab())
                    {
                        Destroy(participations[playerIndex].Person.GameObject);
                        activeParticipation.Person.GameObject =
                            PrefabLoader.Clone(activeParticipation.Person.GetAssociatePrefab(), activeParticipation.Person.X, activeParticipation.Person.Y);
                    }
                    else
                    {
                        // With the same prefab, the object and the current position are kept, and
                        // the received position becomes TargetPosition. For example, at (0, 0)
                        // receiving (3, 0), X stays 0 and the target becomes (3, 0).
                        activeParticipation.Person.GameObject = participations[playerIndex].Person.GameObject;
                        var oldX = participations[playerIndex].Person.X;
                        var oldY = participations[playerIndex].Person.Y;
                        activeParticipation.Person.TargetPosition =
                            new Vector2(activeParticipation.Person.X, activeParticipation.Person.Y);
                        activeParticipation.Person.X = oldX;
                        activeParticipation.Person.Y = oldY;
                    }

                    participations[playerIndex] = activeParticipation;   
                });
            }
        }

        /**<summary>
         * Reçoit un message pour l'événement de déconnexion, on supprime le joueur de la liste et on supprime son GameObject
         * </summary>
         * <param name="message">Message reçu</param>
         */
        private void ReceivePusherMessageDisconnect(JObject message)
        {
            ActionsQueue.Enqueue(() =>
            {
                // Wolves following the leaving player are released and respawned with the
                // non-fighting prefab. This must happen before RemoveAt, because the filter reads
                // participations[index].
                var index = GetIndexOfPlayer(message["id"].ToObject<int>());
                // Release des loups qu'il suivait
                foreach (var wolf in Game.Creatures.Where(item => item is Wolf followingWolf && followingWolf.FollowParticipation == participations[index].Id).ToList())
                {
                    if (wolf is Wolf wolfCasted)
                    {
                        wolfCasted.FollowParticipation = -1;
                        wolfCasted.IsFighting = false;
                        PrefabLoader.DestroyObject(wolfCasted.GameObject);
                        wolfCasted.GameObject = PrefabLoader.Clone(wolfCasted.GetAssociatePrefab(), wolfCasted.X, wolfCasted.Y);
                    }
                }
                Destroy(participations[index].Person.GameObject);
                participations.RemoveAt(index);
            });
        }

        /**<summary>
         * Reçoit un message pour l'événement de loup, on met à jour le statut du loup présent dans la liste du jeu
         * </summary>
         * <param name="message">Message reçu</param>
         */
        private void ReceivePusherMessageWolf(JObject message)
        {
            var downloadedWolf = message["wolf"].ToObject<Wolf>();
            var participationId = message["participationId"].ToObject<int>();

            // Messages we sent are ignored. From the others, only TargetPoint is taken; each
            // client moves the wolf itself.
            if (myParticipationId != participationId)
            {
                var wolf = (Wolf)Game.Creatures.Find(item => item is Wolf castedWolf && castedWolf.Id == downloadedWolf.Id);
                wolf.TargetPoint = downloadedWolf.TargetPoint;
            }
        }

        private void ReceivePusherMessageFinished(JObject message)
        {
            ActionsQueue.Enqueue(() =>
            {
                Destroy(Instance);
                SceneManager.LoadScene("End");
            });
        }
        
        
        /**<summary>
         * Retourne la participation de l'utilisateur actuel
         * </summary>
         */
        public Participation GetMyParticipation()
        {
            // This throws if our own id is not in participations.
            return participations[GetIndexOfPlayer(myParticipationId)];
        }

        /**<summary>
         * Envoi un message pour l'événement de déconnexion
         * </summary>
         */
        public async void OnApplicationQuit()
        {
            // Release des loups qu'il suivait
            foreach (var wolf in Game.Creatures.Where(item => item is Wolf followingWolf && followingWolf.FollowParticipation == myParticipationId).ToList())
            {
                if (wolf is Wolf wolfCasted)
                {
                    wolfCasted.FollowParticipation = -1;
                    wolfCasted.IsFighting = false;
                }
            }

            // The wolves released above go out in this last room broadcast, so the other clients
            // see them free.
            SendRoomData(false);
            Destroy(this);

            if (PlayerPrefs.GetString("Mode") == "prod")
            {
                await Request.Post(new JObject
                {
                    ["event"] = "event-disconnect",
                    ["participation"] = $"api/participations/{myParticipationId}",
                }, "/api/messages");
            }
            
            await _pusherService.Disconnect();
        }
        
        /**<summary>
         * Met à jour le jeu en recréant les objets, bâtiments et créatures en fonction de la nouvelle représentation du jeu
         * </summary>
         * <param name="data">Data du jeu en Json</param>
         */
        public void UpdateGame(JObject data)
        {
            // The converters rebuild the concrete Item, Building and Creature subclasses stored in
            // the Game lists.
            var settings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new ItemConverter(),
                    new BuildingConverter(),
                    new CreatureConverter()
                }
            };
            // Deserialization can run on the Pusher thread; destroying and creating objects is
            // queued for the main thread.
            var newGame = JsonConvert.DeserializeObject<Game>(data.ToString(), settings);
            
            ActionsQueue.Enqueue(() =>
            {
                // Game is null on a joiner's first load, so there is nothing to destroy.
                if (Game != null)
                {
                    foreach (var item in Game.PositionedItems)
                    {
                        Destroy(item.GameObject);
                    }
                    foreach (var building in Game.Buildings)
                    {
                        Destroy(building.GameObject);
                    }
                    foreach (var creature in Game.Creatures)
                    {
                        Destroy(creature.GameObject);
                    }
                }

                foreach (var item in newGame.PositionedItems)
                {
                    item.GameObject = PrefabLoader.Clone(item.GetAssociatePrefab(), item.X, item.Y);
                }
                foreach (var building in newGame.Buildings)
                {
                    building.GameObject = PrefabLoader.Clone(building.GetAssociatePrefab(), building.X, building.Y);
                }
                
                foreach (var creature in newGame.Creatures)
                {
                    creature.GameObject = PrefabLoader.Clone(creature.GetAssociatePrefab(), creature.X, creature.Y);
                }

                // Game is swapped only after the old objects are destroyed and the new ones
                // cloned.
                Game = newGame;
            });
        }

        /**<summary>
         * Permet de fixer la caméra sur le joueur, à mettre à jour à chaque fois que l'on modifie le GameObject
         * </summary>
         * <param name="participation">Participation utilisée pour paramètrer la caméra</param>
         */
        public void FixCameraOnParticipation(Participation participation)
        {
            // Call this after each GameObject replacement, so movement and the camera follow the
            // new object.
            participation.Person.GameObject.AddComponent<PlayerMovement>();
            FindFirstObjectByType<PlayerMovement>().SetRoom(this);
            cinemachineCamera = FindFirstObjectByType<CinemachineCamera>();
            cinemachineCamera.LookAt = participation.Person.GameObject.transform;
            cinemachineCamera.Follow = participation.Person.GameObject.transform;
        }

        /**<summary>
         * Envoi sur le Pusher les données de la room (Jeu)
         * </summary>
         * <param name="isRestricted">Si le message est restreint</param>
         */
        public void SendRoomData(bool isRestricted)
        {
            var message = new JObject
            {
                ["event"] = "event-room",
                ["room"] = $"api/rooms/{id}",
                ["data"] = JObject.FromObject(Game)
            };
            SendPusherMessage(message, isRestricted);
        }

        /**<summary>
         *  Envoi sur le Pusher les données de la participation (Personne)
         * </summary>
         * <param name="isRestricted">Si le message est restreint</param>
         */
        public void SendParticipationData(bool isRestricted)
        {
            var message = new JObject
            {
                ["event"] = "event-participation",
                ["participation"] = $"api/participations/{myParticipationId}",
                ["data"] = GetMyParticipation().Data,
            };
            SendPusherMessage(message, isRestricted);
        }

        /**<summary>
         *  Envoi sur le Pusher signal de fin de partie avec les data
         * </summary>
         */
        public void SendFinish()
        {
            var message = new JObject
            {
                ["event"] = "event-finished",
                ["participation"] = $"api/participations/{myParticipationId}",
                ["data"] = GetMyParticipation().Data,
            };
            SendPusherMessage(message, false);
        }

        /**<summary>
         *  Envoi sur le Pusher les données du loup (Participation id + Wolf)
         * </summary>
         * <param name="wolf">Wolf à envoyer</param>
         */
        public void SendWolfData(Wolf wolf)
        {
            var message = new JObject
            {
                ["event"] = "event-wolf",
                ["room"] = $"api/rooms/{id}",
                ["data"] = new JObject
                {
                    ["wolf"] = JObject.FromObject(wolf),
                    ["participationId"] = myParticipationId,
                },
            };
            SendPusherMessage(message, false);
        }

        /**<summary>
         * On joue les actions dans la boucle du jeu s'il y en a<br/>
         * Si la room est chargée on met à jour l'affichage des points de vie<br/>
         * On vérifie les intéractions avec les éléments à proximité
         * On met également à jour les déplacements (fluidité)
         * </summary>
         */
        void Update()
        {
            // Actions queued from the Pusher thread run first, so the rest of the frame sees the
            // latest state.
            while (ActionsQueue.TryDequeue(out var action))
            {
                action();
            }

            if (isLoaded)
            {
                // Ceiling keeps fractional wolf damage readable: 99.9 life shows as 100.
                lifeText.text = $"Vie : {Math.Ceiling(GetMyParticipation().Person.Life)}";
                
                var participation = GetMyParticipation();
                
                KeyboardActions.CheckKeyBoard();
                
                // Each nearby-triggered object checks for interaction with us; creatures also run
                // Lives, which is where wolves find their path.
                foreach (var creature in MakeList.MakePositionedList(TriggerType.WhileNearby))
                {
                    creature.CheckAndInteract(participation);
                        
                    if (creature is Creature castedCreature)
                    {
                        castedCreature.Lives();
                    }
                }
                // Other players glide toward their last received position; our own person is moved
                // by PlayerMovement.
                foreach (var participant in participations.Where(item => item.Id != myParticipationId))
                {
                    participant.Person.UpdateMovement();
                }
            }
        }
    }
}
