/*
 * Contract for factory-issued archivers: set sources, target folder and options, then call
 * Archive.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Archiver
{
	public interface IFennedorArchiver : Factoryable
	{
		void Archive();

		string[] SourcePatterns { get; set; }
		string SourcePath { get; set; }

		string ArchivePath { get; set; }
		string ArchiveName { get; set; }
		bool DeleteArchived { get; set; }
		bool VerifyZip { get; set; }

	}
}
