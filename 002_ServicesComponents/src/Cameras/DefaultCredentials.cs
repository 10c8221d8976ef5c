/*
 * Keeps fixed default values for camera accounts: a user name and password, plus description texts
 * for the admin, operator and viewer users.
 */
namespace Services.Components.Cameras
{
	public static class DefaultCredentials
	{
		public static readonly string TelvonexUserName = "root";
		public static readonly string DefaultTelvonexPassword = "pass";

		public static readonly string AdminUserComment = "The admin user for the TELVONEX Camera Companion";
		public static readonly string OperatorUserComment = "The operator user for the TELVONEX Camera Companion";
		public static readonly string ViewerUserComment = "The viewer user for the TELVONEX Camera Companion";
	}
}
