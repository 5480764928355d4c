/*
 * Holds video-call state shared across the app as static members. It covers the default local and
 * remote stream ids, the current live session and its streams, the user token, the RTMP settings,
 * the call type, an in-progress flag and the video profile.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Videocall;

namespace Prometheus {
		public static class AgoraConsts {
	        public const uint UnknownLocalStreamId = 0;
	        public const uint UnknownRemoteStreamId = 1;
	        public static AgoraCurrentVideoLive CurrentVideoLive { get; set; }
	        public static List<AgoraCurrentStreams> CurrentStreams { get; set; }
	        public static AgoraUserToken UserToken { get; set; }
	        public static bool HasRTMP { get; set; }
	        public static List<string> RTMPurl { get; set; }
	        public static VideoCallType VideoCallType = VideoCallType.User;
	        public static bool VideoCallInProgress = false;
	        
	        public static VideoAgoraProfile VideoAgoraProfile = VideoAgoraProfile.Portrait360P;
		}

}
