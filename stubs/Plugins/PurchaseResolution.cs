// Stand-in for the PlayHaven SDK's purchase resolution enum (SDK not available here).
namespace PlayHaven
{
	public enum PurchaseResolution
	{
		Buy,
		Cancel,
		Error
	}
}
