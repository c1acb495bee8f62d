/*
 * Saves an object graph to a file with BinaryFormatter and reads it back. The reader returns null
 * instead of throwing when the file is missing or cannot be deserialized, and logs the error in
 * the second case.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using log4net;

namespace PlcKit {
	public class Archiver {
		private static readonly ILog logger =
			LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public Archiver() { }

		public static void ArchiveRootObject(object obj, string filePath) {
			IFormatter formatter = new BinaryFormatter();
			// FileMode.Create truncates an existing file, and FileShare.None blocks other opens
			// until the using block closes the stream.
			using (Stream stream = new FileStream
					   (filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
				formatter.Serialize(stream, obj);
			}
		}

		public static object UnarchiveObjectWithContentsOfFile(string filePath) {
			IFormatter formatter = new BinaryFormatter();
			FileInfo info = new FileInfo(filePath);
			if(info.Exists) {
				using (Stream stream = new FileStream
						   (filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					try {
						return formatter.Deserialize(stream);
					} catch (Exception e) {
						logger.Error(e);
					}
				}
			}
			return null;
		}
	}
}
