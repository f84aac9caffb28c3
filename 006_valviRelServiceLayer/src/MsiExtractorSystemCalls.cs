/*
 * Gives MSI extraction code a narrow set of file, directory, clock and MSI operations by
 * forwarding each call to the ISystemCalls instance it was built with. Some calls fix arguments
 * that the underlying call leaves open, so callers cannot change them.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer
{	
	/// <summary>
	/// Pass through Syscalls calls to extractible methods
	/// </summary>
	public class MsiExtractorSystemCalls : IMsiExtractorSystemCalls
	{
		private readonly ISystemCalls _systemCalls;

		public MsiExtractorSystemCalls(ISystemCalls systemCalls)
		{
			_systemCalls = systemCalls;
		}

		public bool DirectoryExists(string directoryPath)
		{
			return _systemCalls.DirectoryExists(directoryPath);
		}
		
		public string DirectoryFromFilePath(string filePath)
		{
			return _systemCalls.DirectoryFromFilePath(filePath);
		}
		
		public string PathCombine(params string[] paths)
		{
			return _systemCalls.PathCombine(paths);
		}
		
		public bool DirectoryMoveSafe(string existingPath, string updatedPath)
		{
			return _systemCalls.DirectoryMoveSafe(existingPath, updatedPath);
		}

		public bool FileMoveSafe(string source, string target)
		{
			return _systemCalls.FileMoveSafe(source, target);
		}
		
		/// <summary>
		/// Always passes "*" and true to the underlying directory listing.
		/// </summary>
		public string[] DirectoryGetDirectoriesDeep(string path)
		{
			return _systemCalls.DirectoryGetDirectories(path, "*", true);
		}

		public string[] DirectoryGetFilesDeep(string directory)
		{
			return _systemCalls.DirectoryGetAllFilesDeep(directory);
		}
		
		/// <summary>
		/// Always passes true as the second argument of the underlying delete.
		/// </summary>
		public bool DirectoryDeleteSafe(string directory)
		{
			return _systemCalls.DirectoryDeleteSafe(directory, true);
		}

		/// <summary>
		/// Reads the clock through ISystemCalls on every access, with nothing cached.
		/// </summary>
		public DateTime DateTimeNow => _systemCalls.DateTimeNow;
		
		public string[] GetFilePathsFromMsi(string msiPath)
		{
			return _systemCalls. GetFilePathsFromMsi(msiPath);
		}

		public bool ExtractFromMsi(string sourceMsiPath, string targetDirectory)
		{
			return _systemCalls.ExtractFromMsi(sourceMsiPath, targetDirectory);
		}
	}
}
