namespace TalleNia.Xrc.TrustedConnection.Messages
{}
