namespace valviRel.Shared.Constants
{
	/// <summary>
	/// The environments a feature can be limited to with AllowForEnvironments.
	/// </summary>
	public enum ValvirelEnvironmentType
	{
		Local,
		Development,
		Demo
	}
}
