/*
 * Declares a disposable reader contract with Read, Close and a typed Current item.
 */
namespace Evrano.Common.Data
{
	using System;

	/// <summary>
	/// Reads IDataReader
	/// </summary>
	public interface IReadable : IDisposable
	{
		bool Read();
        void Close();
	}

	public interface IReadable<T> : IReadable
	{
		T Current { get; }
	}
}
