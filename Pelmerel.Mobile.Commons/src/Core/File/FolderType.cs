namespace Pelmerel.Mobile.Commons.Core.File;

/// <summary>
/// The folders the app keeps files in. Cache, Caches, Documents, PersonalFolder and Private are
/// one folder, the app's data root (offline files are written under Cache/Applications but found
/// under Private/Applications and PersonalFolder/Applications); Temp and TemporaryFiles are one
/// temporary folder.
/// </summary>
public enum FolderType
{
	Cache,
	Caches,
	Documents,
	PersonalFolder,
	Private,
	Temp,
	TemporaryFiles
}
