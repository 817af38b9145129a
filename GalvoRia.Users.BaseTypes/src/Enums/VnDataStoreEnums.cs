/*
 * Codes for user groups and channel privileges; stored numbers must not change.
 */
namespace GalvoRia.Users.BaseTypes.Enums
{
	public enum UserGroup : int
	{
		User = 0,
		Administrator = 1,
		Installer = 2,
		Driver = 3,
		OnvifUser = 4,
	}

	public enum UserPrivilege
	{
		RecordControl = 0,
		PTZControl = 1,
	}

}
