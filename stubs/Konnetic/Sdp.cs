// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): SDP (RFC 4566) session descriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Konnetic.Net.Transport;

namespace Konnetic.Signalling.Sdp
{
    public enum SdpMedia
    {
        Audio,
        Other
    }

    public enum SdpMediaProtocol
    {
        RtpAvp
    }

    public enum AudioEncodingPayload
    {
        Pcmu = 0,
        Pcma = 8
    }

    public class SdpOrigin
    {
        public string UserName { get; set; }

        public IPDomain Address { get; set; }
    }

    public class SdpConnection
    {
        public IPDomain Address { get; set; }
    }

    public class TimeDescriptionHeaderField
    {
        public string Timings { get; set; }
    }

    public class AttributeHeaderField
    {
        public AttributeHeaderField(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// m=&lt;media&gt; &lt;port&gt; RTP/AVP &lt;formats&gt;
    /// </summary>
    public class MediaHeaderField
    {
        /// <summary>
        /// The protocol argument is dropped, and GetBytes always writes RTP/AVP; in this stub the
        /// enum has no other protocol to keep.
        /// </summary>
        public MediaHeaderField(SdpMedia media, int port, SdpMediaProtocol protocol, string[] formats)
        {
            this.Media = media;
            this.Port = port;
            this.Formats = new List<string>(formats);
        }

        public SdpMedia Media { get; private set; }

        public int Port { get; private set; }

        public List<string> Formats { get; private set; }

        public void AddFormat(AudioEncodingPayload payload)
        {
            this.AddFormat(((int)payload).ToString());
        }

        public void AddFormat(string format)
        {
            this.Formats.Add(format);
        }
    }

    public class MediaDescriptionHeaderField
    {
        public MediaDescriptionHeaderField()
        {
            this.Attributes = new List<AttributeHeaderField>();
        }

        public MediaHeaderField MediaHeaderField { get; set; }

        public List<AttributeHeaderField> Attributes { get; private set; }
    }

    /// <summary>
    /// A session description with its origin, name, connection, times and media. Read from a body, a
    /// media-level connection stands in for a missing session-level one.
    /// </summary>
    public class SdpMessage
    {
        public SdpMessage()
        {
            this.Origin = new SdpOrigin { UserName = "-" };
            this.SessionName = "-";
            this.Connection = new SdpConnection();
            this.TimeDescriptions = new List<TimeDescriptionHeaderField>();
            this.MediaDescriptions = new List<MediaDescriptionHeaderField>();
        }

        public SdpMessage(byte[] body)
            : this()
        {
            MediaDescriptionHeaderField media = null;
            // Only o, s, c, t, m and a lines are read: any other line, and any a= line before the
            // first m=, is dropped, whereas SDP keeps session-level attributes.
            foreach (var line in Encoding.UTF8.GetString(body).Split('\n').Select(line => line.Trim()).Where(line => line.Length > 2 && line[1] == '='))
            {
                var value = line.Substring(2);
                var words = value.Split(' ');
                switch (line[0])
                {
                    case 'o':
                        this.Origin = new SdpOrigin { UserName = words[0], Address = new IPDomain(words.Last()) };
                        break;
                    case 's':
                        this.SessionName = value;
                        break;
                    case 'c':
                        if (media == null || this.Connection.Address == null)
                            this.Connection.Address = new IPDomain(words.Last().Split('/')[0]);
                        break;
                    case 't':
                        this.TimeDescriptions.Add(new TimeDescriptionHeaderField { Timings = value });
                        break;
                    case 'm':
                        media = new MediaDescriptionHeaderField();
                        media.MediaHeaderField = new MediaHeaderField(words[0] == "audio" ? SdpMedia.Audio : SdpMedia.Other,
                            int.Parse(words[1].Split('/')[0]), SdpMediaProtocol.RtpAvp, words.Skip(3).ToArray());
                        this.MediaDescriptions.Add(media);
                        break;
                    case 'a':
                        if (media != null)
                        {
                            var colon = value.IndexOf(':');
                            media.Attributes.Add(colon < 0 ? new AttributeHeaderField(value, null) : new AttributeHeaderField(value.Substring(0, colon), value.Substring(colon + 1)));
                        }
                        break;
                }
            }
        }

        public SdpOrigin Origin { get; private set; }

        public string SessionName { get; set; }

        public SdpConnection Connection { get; private set; }

        public List<TimeDescriptionHeaderField> TimeDescriptions { get; private set; }

        public List<MediaDescriptionHeaderField> MediaDescriptions { get; private set; }

        public byte[] GetBytes()
        {
            var text = new StringBuilder("v=0\r\n");
            // The o= line always writes session version 1, the current UTC ticks as session id and
            // IP4, and the c= line also writes IP4, even for an IPv6 address, which SDP writes as
            // IP6.
            text.AppendFormat("o={0} {1} 1 IN IP4 {2}\r\ns={3}\r\n", this.Origin.UserName, DateTime.UtcNow.Ticks, this.Origin.Address ?? this.Connection.Address, this.SessionName);
            if (this.Connection.Address != null)
                text.AppendFormat("c=IN IP4 {0}\r\n", this.Connection.Address);
            this.TimeDescriptions.ForEach(time => text.AppendFormat("t={0}\r\n", time.Timings));
            foreach (var media in this.MediaDescriptions)
            {
                var field = media.MediaHeaderField;
                text.AppendFormat("m={0} {1} RTP/AVP {2}\r\n", field.Media.ToString().ToLowerInvariant(), field.Port, string.Join(" ", field.Formats));
                media.Attributes.ForEach(attribute => text.Append("a=").Append(attribute.Name).Append(attribute.Value == null ? string.Empty : ":" + attribute.Value).Append("\r\n"));
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }
    }
}
