namespace TalleNia.Xrc.Network
{}
