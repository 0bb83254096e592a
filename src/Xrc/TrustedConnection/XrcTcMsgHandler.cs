/*
 * Callback signature that receives a trusted-connection message together with the object raising
 * it.
 */
namespace TalleNia.Xrc.TrustedConnection
{
    public delegate void XrcTcMsgHandler(object sender, Messages.XrcTcMsg msg);
}
