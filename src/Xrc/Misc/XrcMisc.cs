namespace TalleNia.Xrc.Misc
{}
