namespace Evrano.Common.Data
{
	/// <summary>
	/// A command that can be executed against the application
	/// </summary>
	/// <remarks>
	/// http://c2.com/cgi/wiki?CommandPattern
	/// </remarks>
	public interface IExecutable
	{
		/// <summary>
		/// Executes the implementing object against the business tier.
		/// </summary>
		object Execute();
	}
}
