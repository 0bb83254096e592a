/*
 * Callback signature that receives one message from the streaming server.
 */
using TalleNia.XriPipes.Messages;

namespace TalleNia.XriPipes
{
    public delegate void XriNpServerListener(XriStreamingServerMessage msg);
}
