// Stand-in for an XRC site (a radio repeater site, a device), not a site: it listens on the TCP port
// given on its command line and plays one site's side of the trusted connection for the service. It
// answers a KeepAlive with a KeepAlive and a NetCallRequest with a NetCallResponse (same message id,
// result Incall, its port + 1 as the audio port, the requested radio as target), prints each message
// it gets, and sends what a site sends when told on its standard input, one command a line:
//   reg radio|console <id> [timestamp]     a unit registers (SuReg)
//   dereg radio|console <id> [timestamp]   a unit deregisters (UnitDereg)
//   groups reg|dereg <id> [<id> ...]       the site holds (or drops) these groups (GroupListReg)
//   dial <radio id> <digits>               a radio dials a number (DialString)
//   leave radio|console|group <id>         a unit leaves a call (NetCallDisconnect)
// A timestamp counts milliseconds since 1970 (UTC); the default is now.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalleNia.Xrc.TrustedConnection.Messages;
using XriConfigurationLib;

namespace XrcSiteStandIn
{
    public static class Program
    {
        private static NetworkStream service;
        private static int port;

        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: XrcSite <port>");
                return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("XRC site stand-in listening on 127.0.0.1:{0}", port);
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();

            StandInConsole.Run(Command, Send);
            return 0;
        }

        private static void Serve(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Console.WriteLine("service connected from {0}", client.Client.RemoteEndPoint);
                service = client.GetStream();
                try
                {
                    while (true)
                    {
                        var msg = Read(service);
                        Console.WriteLine("got {0}{1}", msg.GetType().Name, msg);
                        if (msg is XrcTcKeepAlive)
                            Send(new XrcTcKeepAlive());
                        var request = msg as XrcTcNetCallRequest;
                        if (request != null)
                            Send(new XrcTcNetCallResponse { MessageId = request.MessageId, Result = TcCallRequestResultCode.Incall, Port = port + 1, Target = request.Radio });
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("service gone: {0}", e.Message);
                }
            }
        }

        private static XrcTcMsg Read(Stream str)
        {
            var header = new byte[XrcTcMsg.HEADER_LEN];
            str.ReadExactly(header);
            var len = XrcTcMsg.GetLen(header);
            var frame = new byte[header.Length + (len > 0 ? len + 2 : 0)];
            header.CopyTo(frame, 0);
            str.ReadExactly(frame, header.Length, frame.Length - header.Length);
            var msg = (XrcTcMsg)Activator.CreateInstance(XrcTcMsg.OpCode2Type[XrcTcMsg.GetOpCode(header)]);
            var body = new MemoryStream(frame, 2, frame.Length - 2);
            msg.Decode(body);
            return msg;
        }

        private static void Send(XrcTcMsg msg)
        {
            lock (typeof(Program))
            {
                if (service == null)
                    throw new IOException("the service is not connected");
                msg.Encode(service);
            }
            Console.WriteLine("sent {0}{1}", msg.GetType().Name, msg);
        }

        private static XrcTcMsg Command(string[] words)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            switch (words.FirstOrDefault())
            {
                case "reg":
                    return new XrcTcSuReg { Su = Unit(words[1], words[2]), Timestamp = words.Length > 3 ? long.Parse(words[3]) : now };
                case "dereg":
                    return new XrcTcUnitDereg { Unit = Unit(words[1], words[2]), Timestamp = words.Length > 3 ? long.Parse(words[3]) : now };
                case "groups":
                    var groups = new XrcTcGroupListReg { RegOperation = words[1] == "dereg" ? RegOperation.DEREGISTER : RegOperation.REGISTER, Timestamp = now };
                    groups.GroupList.AddRange(words.Skip(2).Select(id => Unit("group", id)));
                    return groups;
                case "dial":
                    return new XrcTcDialString { Radio = Unit("radio", words[1]), Digits = words[2] };
                case "leave":
                    return new XrcTcNetCallDisconnect { Target = Unit(words[1], words[2]) };
                case null:
                    return null;
                default:
                    throw new ArgumentException("commands: reg, dereg, groups, dial, leave");
            }
        }

        private static XriUnit Unit(string type, string id)
        {
            return new XriUnit { Type = type == "console" ? UnitType.Consoleset : type == "group" ? UnitType.Group : UnitType.Radio, Id = int.Parse(id) };
        }
    }
}
