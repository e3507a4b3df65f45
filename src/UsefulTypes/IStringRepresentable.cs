namespace Evrano.Common.UsefulTypes
{
	/// <summary>
	/// Warpper interface for providing string representation
	/// of an object
	/// </summary>
	public interface IStringRepresentable
	{
		/// <summary>
		/// Supplies the text form of the object.
		/// </summary>
		string GetString();
	}
}
