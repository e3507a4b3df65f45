namespace Evrano.Common.Data.Validation
{
	/// <summary>
	/// An object that can validate itself against its business rules.
	/// </summary>
	public interface IValidatable
	{
		/// <summary>
		/// Adds failures to the visitor instead of throwing, so several objects can report into one
		/// visitor.
		/// </summary>
		void Validate(ValidationVisitor validator);
		void Validate();
	}
}
