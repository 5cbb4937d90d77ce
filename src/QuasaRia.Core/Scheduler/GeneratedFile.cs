/*
 * Holds one generated file's name, format and bytes. It builds a file-system-safe name with an
 * extension chosen from the format.
 */
using System;
using System.IO;

namespace QuasaRia.Core.Scheduler
{
	public class GeneratedFile
	{
		public string FileName { get; }
		public GenerationFileType FileType { get; }
		public byte[] FileData { get; }

		public GeneratedFile(string fileName, GenerationFileType fileType, byte[] fileData)
		{
			FileName = fileName;
			FileType = fileType;
			FileData = fileData;
		}

		public string ToSafeFilenameWithExtension()
		{
			return ConvertToSafeFilenameWithExtension(FileName, FileType);
		}

		public static string ConvertToSafeFilename(string filename)
		{
			// Splits on invalid file-name characters and rejoins with underscores, then turns dots
			// into underscores and trims. For example, "Q1/Sales.v2 " becomes "Q1_Sales_v2" where
			// "/" is invalid. A null filename throws.
			return string.Join("_", filename.Split(Path.GetInvalidFileNameChars())).Replace('.', '_').Trim();
		}

		public static string ConvertToSafeFilenameWithExtension(string filename, GenerationFileType fileType)
		{
			// Dots are already replaced, so the only dot in the result is the one added before the
			// extension.
			return ConvertToSafeFilename(filename) + '.' + GetFileExtension(fileType);
		}


		public static string GetFileExtension(GenerationFileType fileType)
		{
			switch (fileType)
			{
				case GenerationFileType.Excel:
					return "xlsx";
				case GenerationFileType.Json:
					return "json";
				case GenerationFileType.Xml:
					return "xml";
				// Any format without a case here throws NotImplementedException, which also
				// surfaces from ToSafeFilenameWithExtension.
				default:
					throw new NotImplementedException();
			}
		}
	}
}
