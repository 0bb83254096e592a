// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): transport types.
using System;
using System.Net;

namespace Konnetic.Net.Transport
{
    public enum TransportProtocol
    {
        Tcp
    }

    /// <summary>
    /// A host as written: an IP address or a name. Address is null when the text is not an IP address.
    /// </summary>
    public class IPDomain
    {
        public IPDomain(string hostOrIp)
        {
            this.AddressText = hostOrIp;
            IPAddress address;
            this.Address = IPAddress.TryParse(hostOrIp, out address) ? address : null;
        }

        public string AddressText { get; private set; }

        public IPAddress Address { get; private set; }

        public override string ToString()
        {
            return this.AddressText;
        }
    }

    /// <summary>
    /// A host and, when one was written, a port.
    /// </summary>
    public class IPDomainPort : IPDomain
    {
        public IPDomainPort(IPAddress address, int port)
            : this(address.ToString(), port)
        {
        }

        public IPDomainPort(string hostOrIp, int? port)
            : base(hostOrIp)
        {
            this.Port = port;
        }

        public int? Port { get; private set; }

        public override string ToString()
        {
            return this.Port == null ? this.AddressText : this.AddressText + ":" + this.Port;
        }
    }

    public class DestinationTuple
    {
        public DestinationTuple(IPAddress address, int port, TransportProtocol protocol)
        {
            this.EndPoint = new IPEndPoint(address, port);
        }

        public IPEndPoint EndPoint { get; private set; }
    }

    /// <summary>
    /// The bytes of one message as they crossed the wire.
    /// </summary>
    public class TransportData
    {
        public byte[] Content { get; set; }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public IPEndPoint Sender { get; set; }

        public IPEndPoint LocalInterface { get; set; }

        public TransportData Data { get; set; }
    }

    public class DataSentEventArgs : EventArgs
    {
        public IPEndPoint Destination { get; set; }

        public byte[] Data { get; set; }
    }
}
