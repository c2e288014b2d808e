/*
 * Declares a setup action run by Perform; SetupErrors keeps Success at zero and failures negative.
 */
using System;
using static System.Environment;
namespace EvriNix.DatabaseFramework.Setup
{
	public enum SetupErrors
	{
		Success					=  0
		, OutputFileError		= -4
		, NoCommands			= -5
		, SomeFailed			= -6
	}

	public interface IDatabaseSetupAction
	{
		String OutputFilename { get; set; }
		Int32 Perform(Boolean isUpgrade);
	}
}
