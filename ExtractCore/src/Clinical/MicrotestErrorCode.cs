/*
 * Named error codes whose numeric values are set explicitly, not sequentially.
 */
namespace ExtractCore.Clinical
{
	public enum MicrotestErrorCode
	{
		TooManyResults = 10,
		FailedToAuthenticate = 20,
		UserPermissionMissing = 501,
		ApiMissing = 503,
		ParameterMissing = 504,
		InternalSpiderError = 517
	}
}
