namespace Evrano.Common.FluentSql
{
	/// <summary>
	/// Represents the executing status of Sql-command
	/// </summary>
	public enum ExecStatus
	{
		/// <summary>
		/// Command not executed.
		/// </summary>
		NotExecuted,

		/// <summary>
		/// Command was executed successfully.
		/// </summary>
		Success,

		/// <summary>
		/// Command was finished with error.
		/// </summary>
		Failed
	}
}
