/*
 * Holds one shared websocket client and forwards its disconnection, reconnection and message
 * notifications to static events that any code can subscribe to. Start must run before Send,
 * because Send works on the client that Start creates. Only the text of each received message is
 * passed on to OnMessageReceived.
 */
using System;
using System.Net.WebSockets;
using Microsoft.AppCenter.Crashes;
using Websocket.Client;
using Xamarin.Forms;

namespace Prometheus.Core.Utils {
    public class WebsocketHelper {

        
        public static event Action<string> OnMessageReceived;
        public static event Action OnDisconnectionHappened;

        public static event Action OnReconnectionHappened;

        static WebsocketClient client;

        
        public static void Start(string  url) {

            client = new WebsocketClient(new Uri(url));
            // With a ReconnectTimeout of 10 seconds, the library reconnects when no message
            // arrives within that span.
            client.ReconnectTimeout = TimeSpan.FromSeconds(10);


            client.DisconnectionHappened.Subscribe (info => {
                OnDisconnectionHappened?.Invoke();
                
            });
            client.ReconnectionHappened.Subscribe(info => {
                OnReconnectionHappened?.Invoke();
            });

            client.MessageReceived.Subscribe(
               msg => {
                    OnMessageReceived?.Invoke(msg.Text);
             });
            client.Start();
        }

        public static void Send(string msg) {
            // A message sent while the client is not running is dropped, not queued.
            if (client.IsRunning == true) {
                client.Send(msg);
            }
            
        }
    }
}
