/*
 * Builds a decoded streaming-server message from an opcode and a BinaryReader. ParseMessage picks
 * the concrete message class for the opcode, lets that object read its own fields from the reader,
 * and then logs it. An opcode with no matching case yields null, and nothing is read from the
 * reader for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalleNia.Util;

namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// decodes messages for XRC
    /// </summary>
    public class XssMessageFactory
    {
        static Dictionary<int, Type> msgTab = null;

        static XssMessageFactory()
        {
            msgTab = new Dictionary<int, Type>();

            msgTab.Add((int)XssMsgOpCode.SetupRequest, typeof(XssSetupRequest));
            msgTab.Add((int)XssMsgOpCode.SetupPcmToIpscResp, typeof(XssSetupPcmToIpscResp));
        }

        /// <summary>
        /// Decodes a message and returns an object of type XriStreamingServerMessage
        /// </summary>
        public XriStreamingServerMessage ParseMessage(BinaryReader br, ushort opCode)
        {
            XriStreamingServerMessage msg = null;
            
            
            // A value that is not a known XssMsgOpCode still casts without error; it simply
            // matches no case, so msg stays null.
            switch((XssMsgOpCode) opCode)
            {
                    // These first two are stream config requests and responses
                case XssMsgOpCode.SetupPcmToIpscResp: msg = new XssSetupPcmToIpscResp(); break;
                case XssMsgOpCode.Teardown: msg = new XssTeardown(); break;
                    // The rest are async event sub-messages
                case XssMsgOpCode.EventFirstRadioAudio: msg = new XssEventFirstRadioAudio(); break;
                case XssMsgOpCode.EventLostAudio: msg = new XssEventLostAudio(); break;
                case XssMsgOpCode.EventMaxCallTimeExceeded: msg = new XssEventMaxCallTimeExceeded(); break;
                case XssMsgOpCode.EventPhoneDtmf: msg = new XssEventPhoneDtmf(); break;
                case XssMsgOpCode.EventSendBufferDry: msg = new XssEventSendBufferDry(); break;
                case XssMsgOpCode.Ack: msg = new XssAck(); break;
                case XssMsgOpCode.Nak: msg = new XssNak(); break;

                    // These two are used for socket/session heartbeat
                case XssMsgOpCode.Ping: msg = new XssPing(); break;
                case XssMsgOpCode.Pong: msg = new XssPong(); break;
                    
                    // This is just informational
                case XssMsgOpCode.VersionInfo: msg = new XssVersionInfo(); break;


            }

            // Decoding and logging happen only for a recognised opcode. For null, the reader's
            // position is left unchanged and the caller gets null back.
            if (msg != null)
            {
                // Each message class reads its own body from br, starting at the reader's current
                // position.
                msg.Decode(br);
                debug.LogLine(DebugLvl.NPS_MSG, msg.ToString());
            }

            return msg;
        }

        public XssMessageFactory()
        {
        }
        /// <summary>
        /// Debug logger singleton, fetched once when each factory instance is constructed and used
        /// for the NPS_MSG trace after every successful decode.
        /// </summary>
        XriDebug debug = XriDebug.GetInstance();
    
    }
}
