/*
 * Agora real-time messaging: account login and logout, plus channel create, send, leave and member
 * queries. Every method returns void, so results arrive through the events.
 */
using System;

namespace Prometheus.Rtm
{
    public interface IAgoraRtmService
    {
        event Action<string, AgoraRtmMessage> OnMessageReceived;

        event Action<string> OnMemberJoined;

        event Action<string> OnMemberLeft;

        event Action<bool> OnJoinChannel;

        event Action<bool> OnLeaveChannel;

        event Action<bool> OnLoggedStatus;

        // data: if true receiving Channel members, else channle users
        event Action<bool, int> OnGetMembers;

        void Init();

        /// <summary>
        /// Login reports back through onCompletion or onError rather than through a return value.
        /// </summary>
        void Login(string token, string account, Action onCompletion, Action onError);

        void Logout();

        void CreateChannel(string channelName);

        void SendToChannel(string channel, AgoraRtmMessage msg);

        void LeaveChannel(string channel);

        void GetMembers(string channel);
    }
}
