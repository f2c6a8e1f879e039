/*
 * Carries one log message: its kind, a sender name and the text.
 */
using System;

namespace SolmeMex
{
    class DebugMessage
    {
        public enum DebugMessageType
        {
            Debug,
            Error
        }

        public DebugMessageType MsgType;
        public string Sender;
        public string Message;

        /// <summary>
        /// Создать дебажное сообщение
        /// </summary>
        public DebugMessage(string msg)
        {
            MsgType = DebugMessageType.Debug;
            Sender = "SolmeMex";
            // The one-argument form always marks the message as Debug, uses a fixed sender and
            // ends the text with a newline. The three-argument form stores its inputs as given.
            Message = msg + Environment.NewLine;
        }

        public DebugMessage(DebugMessageType type, string Sender, string Msg)
        {
            this.MsgType = type;
            this.Sender = Sender;
            this.Message = Msg;
        }
    }
}
