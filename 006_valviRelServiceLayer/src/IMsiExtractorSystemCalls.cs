using System;

namespace valviRel.ServiceLayer
{
	/// <summary>
	/// The file system and MSI operations that <see cref="MsiExtractor"/> uses.
	/// </summary>
	public interface IMsiExtractorSystemCalls
	{
		bool DirectoryExists(string directoryPath);
		string DirectoryFromFilePath(string filePath);
		string PathCombine(params string[] paths);
		bool DirectoryMoveSafe(string existingPath, string updatedPath);
		bool FileMoveSafe(string source, string target);
		string[] DirectoryGetDirectoriesDeep(string path);
		string[] DirectoryGetFilesDeep(string directory);
		bool DirectoryDeleteSafe(string directory);
		DateTime DateTimeNow { get; }
		string[] GetFilePathsFromMsi(string msiPath);
		bool ExtractFromMsi(string sourceMsiPath, string targetDirectory);
	}
}
