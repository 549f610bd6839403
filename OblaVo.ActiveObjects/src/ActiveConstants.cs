/*
 * Holds string constants shared by the active objects, such as the IsDirty event name.
 */
namespace OblaVo.ActiveObjects
{
	public class ActiveConstants
	{
		public const string CLocalProxy = "Local";
		public const string CIsDirty = "IsDirty";
		public const string CIsValid = "IsValid";
	}
}
