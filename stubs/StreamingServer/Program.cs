// Stand-in for the streaming server (a media server process), not a media server: it moves no audio. It
// connects to the service's named pipe (name on its command line) and plays the streaming server's side
// of it: a setup request gets a setup response (same message id and server type, result pass, a fresh
// 16-byte server id); an add-target, teardown or prompt play gets an ACK, and a prompt play then a
// send-buffer-dry event for its server id. It prints each message it gets, and on its standard input
// takes one command a line to send what a streaming server sends (the server id defaults to the last
// one made; write it as printed, with or without dashes):
//   audio [server id]          first radio audio
//   lost [server id]           lost audio
//   dtmf <digit> [server id]   a phone DTMF digit
//   ping                       a Ping
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using TalleNia.XriCall;
using TalleNia.XriPipes.Messages;

namespace StreamingServerStandIn
{
    public static class Program
    {
        private static NamedPipeClientStream pipe;
        private static byte[] lastServerId;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: StreamingServer <pipe name>");
                return 1;
            }
            pipe = new NamedPipeClientStream(".", args[0], PipeDirection.InOut);
            pipe.Connect();
            Console.WriteLine("streaming server stand-in connected to pipe {0}", args[0]);
            new Thread(Serve) { IsBackground = true }.Start();

            StandInConsole.Run(Command, Send);
            return 0;
        }

        private static void Serve()
        {
            try
            {
                while (true)
                {
                    var header = new byte[XriStreamingServerMessage.SIZE_OF_BASE_CLASS];
                    pipe.ReadExactly(header);
                    ushort opcode;
                    int bodyLength;
                    ushort bodyHash;
                    if (!XriStreamingServerMessage.ValidateHeader(header, header.Length, out opcode, out bodyLength, out bodyHash))
                        throw new InvalidDataException("bad header");
                    var frame = new byte[header.Length + bodyLength];
                    header.CopyTo(frame, 0);
                    pipe.ReadExactly(frame, header.Length, bodyLength);
                    if (opcode == XriStreamingServerMessage.XSS_SETUP_REQ)
                    {
                        // A setup request is read only as far as its message id and server type.
                        var messageId = BitConverter.ToInt32(frame, 8);
                        Console.WriteLine("got setup request MsgID:{0} Server Type:{1}", messageId, frame[header.Length]);
                        lastServerId = Guid.NewGuid().ToByteArray();
                        Send(new XssSetupPcmToIpscResp { MessageId = messageId, ServerType = frame[header.Length], Result = XssMessageConstants.XSS_RESULT_PASS, ServerId = lastServerId });
                        continue;
                    }
                    var msg = Decode(opcode, frame);
                    if (msg == null)
                    {
                        Console.WriteLine("got unknown opcode {0}", opcode);
                        continue;
                    }
                    Console.WriteLine("got {0}{1}", msg.GetType().Name, msg);
                    if (msg is XssAddTarget || msg is XssTeardown || msg is XssBasePlayWave)
                        Send(new XssAck { MessageId = msg.MessageId });
                    if (msg is XssBasePlayWave)
                        Send(new XssEventSendBufferDry { ServerId = ((XssBasePlayWave)msg).ServerId });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("service gone: {0}", e.Message);
            }
        }

        private static XriStreamingServerMessage Decode(ushort opcode, byte[] frame)
        {
            XriStreamingServerMessage msg;
            switch (opcode)
            {
                case XriStreamingServerMessage.XSS_ADD_TARGET: msg = new XssAddTarget(); break;
                case XriStreamingServerMessage.XSS_PLAY_WAV: msg = new XssPlayWave(0); break;
                case XriStreamingServerMessage.XSS_PLAY_WAV_FILE: msg = new XssPlayWaveFile(0); break;
                default: return new XssMessageFactory().ParseMessage(new BinaryReader(new MemoryStream(frame)), opcode);
            }
            msg.Decode(new BinaryReader(new MemoryStream(frame)));
            return msg;
        }

        private static void Send(XriStreamingServerMessage msg)
        {
            var str = new MemoryStream();
            msg.Encode(new BinaryWriter(str));
            lock (pipe)
                pipe.Write(str.ToArray(), 0, (int)str.Length);
            Console.WriteLine("sent {0}{1}", msg.GetType().Name, msg);
        }

        private static XriStreamingServerMessage Command(string[] words)
        {
            Func<int, byte[]> serverId = index => words.Length > index ? Convert.FromHexString(words[index].Replace("-", string.Empty)) : lastServerId;
            switch (words.Length > 0 ? words[0] : null)
            {
                case "audio":
                    return new XssEventFirstRadioAudio { ServerId = serverId(1) };
                case "lost":
                    return new XssEventLostAudio { ServerId = serverId(1) };
                case "dtmf":
                    return new XssEventPhoneDtmf { Digit = words[1][0], PressEvent = DtmfPressEventType.Start, ServerId = serverId(2) };
                case "ping":
                    return new XssPing();
                case null:
                    return null;
                default:
                    throw new ArgumentException("commands: audio, lost, dtmf, ping");
            }
        }
    }
}
