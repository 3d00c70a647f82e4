/*
 * Exposes the transfer job list and general settings, a Read method, a bool-returning Save, and
 * last and current versions.
 */
using System;
using System.Collections.Generic;
using Zendeza.Domain.Transfer;

namespace Zendeza.Data.BackgroundTransfer
{
	public interface IDataContext
	{
		List<TransferJob> TransferJobs { get; }
		GeneralSettings GeneralSettings { get; }

		bool Save();
		void Read();

		Version LastVersion { get;}
		Version CurrentVersion { get;}
	}
}
