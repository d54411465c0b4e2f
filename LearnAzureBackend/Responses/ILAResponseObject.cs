/*
 * Common shape of API responses: a message text plus a nullable success flag.
 */
namespace LearnAzureBackend.Responses
{
	public interface ILAResponseObject
	{
		string Message { get; set; }
		bool? IsSuccess { get; set; }
	}
}
