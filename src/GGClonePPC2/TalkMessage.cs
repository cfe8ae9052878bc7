/*
 * Bundles what the talk view prints for one message: the sender's number, a nickname, the time and
 * the body, and only the body can be changed after construction.
 */
using System;

namespace GGClonePPC2 {
    /// <summary>
    /// One message of a talk; its body is an HTML fragment.
    /// </summary>
    public class TalkMessage {
        private int msgFrom;
        private string nickname;
        private DateTime time;
        /// <summary>
        /// The talk tab strips the tags from this text, decodes its entities and turns image tags
        /// into bracketed paths before printing it.
        /// </summary>
        private string msgBody;

        public TalkMessage(int msgFrom, string nickname, DateTime time, string body) {
            this.msgFrom = msgFrom;
            this.nickname = nickname;
            this.time = time;
            this.msgBody = body;
        }

        public int MsgFrom {
            get { return msgFrom; }
        }

        public string Nickname {
            get { return nickname; }
        }

        public DateTime Time {
            get { return time; }
        }

        public string MsgBody {
            get { return msgBody; }
            set { msgBody = value; }
        }
    }
}
