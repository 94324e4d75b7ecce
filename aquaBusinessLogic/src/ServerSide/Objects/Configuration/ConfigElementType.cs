namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
	/// <summary>
	/// Kind of a stored configuration element (see ProjectConfigElementHelper for the path of
	/// each).
	/// </summary>
	public enum ConfigElementType
	{
		Undefined = 0,
		NotificationsTemplatesNewUserPassword = 1,
		NotificationsTemplatesChangedPassword = 2
	}
}
