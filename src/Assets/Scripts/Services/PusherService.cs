/*
 * Keeps one websocket to a Pusher server for one channel. Initialize connects, takes the socket id
 * from the first message, subscribes and reads until the subscription succeeds, then starts Listen
 * without awaiting it. As messages arrive, Listen answers pings and hands events on this channel
 * to the handler bound to their name. Messages going out go to the backend over HTTP, not over the
 * socket. Receive is called only by Initialize before Listen starts and then only by Listen, so at
 * most one read is pending at a time.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace App.Services
{
    /**<summary>
     * Connexion à Pusher (protocole 7 sur une websocket) pour recevoir les événements du channel de la room ;
     * les messages sont envoyés par le backend (/api/messages)
     * </summary>
     */
    public class PusherService
    {
        private const string AppKey = "game-key";
        private readonly string _channelName;
        private readonly ClientWebSocket _socket = new();
        private readonly Dictionary<string, Action<JObject>> _events = new();
        private string _socketId;

        public PusherService(string channelName)
        {
            _channelName = channelName;
        }

        /**<summary>
         * Se connecte à Pusher (local en mode "dev") et s'abonne au channel, puis écoute ses événements
         * </summary>
         */
        public async Task Initialize()
        {
            // Mode "dev" uses a local server on port 6001; any other Mode, or none, uses the
            // hosted eu endpoint.
            var host = PlayerPrefs.GetString("Mode") == "dev" ? "ws://127.0.0.1:6001" : "wss://ws-eu.pusher.com";
            await _socket.ConnectAsync(new Uri($"{host}/app/{AppKey}?protocol=7"), CancellationToken.None);
            // The connection_established event carries its data as a JSON string, hence the second
            // parse to reach socket_id.
            _socketId = JObject.Parse((await Receive())["data"].ToString())["socket_id"].ToString();
            await Send(new JObject { ["event"] = "pusher:subscribe", ["data"] = new JObject { ["channel"] = _channelName } });
            // Every message before subscription_succeeded is read and dropped, events included.
            while ((await Receive())["event"].ToString() != "pusher_internal:subscription_succeeded")
            {
            }
            _ = Listen();
        }

        public void BindEvent(string eventName, Action<JObject> action)
        {
            // One handler per event name: binding the same name again replaces the earlier
            // handler.
            _events[eventName] = action;
        }

        /**<summary>
         * Envoie le message au backend qui le relaie sur le channel ; restreint, il porte le socket id de cette connexion pour ne pas lui revenir
         * </summary>
         */
        public async void OnPusherSended(JObject message, bool isRestricted)
        {
            if (isRestricted)
            {
                message["socketId"] = _socketId;
            }
            await Request.Post(message, "/api/messages");
        }

        public async Task Disconnect()
        {
            await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        private async Task Listen()
        {
            while (_socket.State == WebSocketState.Open)
            {
                var message = await Receive();
                // Receive gives null on a close frame; eventName is then null, nothing is
                // dispatched, and the loop ends once the state leaves Open.
                var eventName = message?["event"]?.ToString();
                if (eventName == "pusher:ping")
                {
                    await Send(new JObject { ["event"] = "pusher:pong", ["data"] = new JObject() });
                }
                else if (eventName != null && message["channel"]?.ToString() == _channelName && _events.TryGetValue(eventName, out var action))
                {
                    // A failing handler is logged and the loop keeps listening, so one bad event
                    // does not stop later ones.
                    try
                    {
                        action(JObject.Parse(message["data"].ToString()));
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }

        private async Task<JObject> Receive()
        {
            // Reads in 8 KB chunks until EndOfMessage, so a 20 KB message takes at least three
            // reads.
            var buffer = new byte[8192];
            using var text = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                text.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            // Decodes only after all chunks are joined, so a multi-byte UTF-8 character split
            // across two chunks still decodes correctly.
            return JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
        }

        private Task Send(JObject message)
        {
            // The whole message goes out as one text frame, with endOfMessage set.
            return _socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
