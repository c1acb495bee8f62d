/*
 * Holds the application's settings, a list of PLCs and an auto-run flag, and saves and restores
 * them through Archiver in a file under the user's local application data folder. Load and
 * SaveChanges both go through DOCUMENT_FILE_NAME, and the serialization constructor reads back the
 * same two keys that GetObjectData writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace PlcKit
{
	[Serializable]
	public class Document : ISerializable
	{
		public Document()
		{
		}

        /// <summary>
        /// 設定ファイルのパスを得る
        /// サブフォルダを付け加える
        /// </summary>
        private static string DOCUMENT_FILE_NAME
        {
            get
            {
             // Each read of the path creates the subfolder if it is absent, so both Load and
             // SaveChanges can rely on the folder existing.
             string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
             localAppData += @"\ITO SOFT DESIGN\PlcShare";
             DirectoryInfo di = new DirectoryInfo(localAppData);
             if (!di.Exists) di.Create();

             return localAppData + @"\Document.settings";
            }
        }
        
		public static Document Load()
		{
			try {
				Document doc = (Document)Archiver.UnarchiveObjectWithContentsOfFile(DOCUMENT_FILE_NAME);
				if(doc == null) {
					// 読み込みが成功しなかった場合はデフォルト値
					return new Document();
				}
				return doc;
			} catch (Exception) {
				// Any failure while reading gives null, whereas a null result from Archiver gives
				// a fresh default Document.
				return null;
			}
		}

		public static void SaveChanges(Document doc)
		{
			Archiver.ArchiveRootObject(doc, DOCUMENT_FILE_NAME);
		}

        bool autoRun = false;
        
		IList<Plc> plcs = new List<Plc>();
		public IList<Plc> Plcs {
			get {
				return this.plcs;
			}
			set {
				this.plcs = value;
			}
		}
        
        public bool AutoRun {
            get { return autoRun; }
            set { autoRun = value; }
        }

        public bool IsAutoRun {
            get { return this.AutoRun; }
        }

		public Document(IList<Plc> plcs)
		{
			this.Plcs = plcs;
		}
		
		public Document(SerializationInfo info, StreamingContext context)
        {
			try {
				// A missing or unreadable entry is ignored, leaving the field initializer's value:
				// an empty list or false.
				this.Plcs = (IList<Plc>)info.GetValue("Plcs", typeof(IList<Plc>));
			} catch (Exception) { }
			try {
				this.AutoRun = info.GetBoolean("AutoRun");
			} catch (Exception) { }
        }
		
		public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{ 
			info.AddValue("Plcs", this.Plcs); 
			info.AddValue("AutoRun", this.AutoRun); 
		}
	}
}
