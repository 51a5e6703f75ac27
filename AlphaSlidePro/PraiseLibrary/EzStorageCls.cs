/*
 * Keeps string settings as key=value lines in a text file and mirrors them in an in-memory list.
 * The constructor loads the file. If loading throws, it starts with an empty list and marks the
 * load as failed, and save then refuses to write. getValue reads only the list, while setMyValue
 * and removeKey change the list and then rewrite the whole file through save.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PraiseLibrary
{
	[Serializable]
	public class EzAppSettingKeyValues
	{
		public string varName { get; set; }
		public string varValue { get; set; }
	}


	public class EzStorageCls
	{
		private List<EzAppSettingKeyValues> list;
		private string filePath;
		private bool loadFailed;


		public EzStorageCls(string fPath)
		{
			filePath = fPath;
			try
			{
				load();
			}
			catch (Exception)
			{
				list = new List<EzAppSettingKeyValues>();
				loadFailed = true;
			}
		}


		public string getValue(string key)
		{
			if (list == null)
				list = new List<EzAppSettingKeyValues>();

			foreach (EzAppSettingKeyValues row in list)
			{
				// Keys match exactly and case-sensitively; if the file held a key twice, the first
				// row wins.
				if (row.varName.Equals(key))
				{
					return row.varValue;
				}
			}
			return null;
		}

		public void removeKey(string key)
		{
			if (list == null)
			{ return; }

			if (list.Count < 1) { return; }

			int pos = 0; bool keyFound = false;

			for (pos = 0; pos < list.Count; pos++)
			{
				if (list[pos].varName.Equals(key))
				{
					keyFound = true; break;
				}
			}
			if (keyFound)
			{
				// pos still points at the first match because the loop broke there, so only that
				// row is removed.
				list.RemoveAt(pos);
				save();
			}
		}


		public void setValue(string key, string value, bool saveNow = true)
		{
			setMyValue(key, value, saveNow);
		}

		public void setMyValue(string Key, string value, bool saveNow = true)
		{
			// Any exception is swallowed here, including save's IOException after a failed load;
			// the in-memory change still stands.
			try { 
			if (list == null)
				list = new List<EzAppSettingKeyValues>();

			bool alreadyExists = false;

			int i = 0;
			for (i = 0; i < list.Count; i++)
			{
				if (list[i].varName.Equals(Key))
				{
					alreadyExists = true;
					break;
				}
			}

			if (!alreadyExists)
			{
				EzAppSettingKeyValues ekv = new EzAppSettingKeyValues();
				ekv.varName = Key;
				ekv.varValue = value;
				list.Add(ekv);
			}
			else
			{
				list[i].varValue = value;
			}

			// Passing saveNow false lets a caller batch several changes and call save once.
			if (saveNow)
			{
				save();
			}
			}
			catch(Exception)
            {

            }
		}


		public void load()
		{
			// Clearing first makes load replace the entries rather than merge them; a missing file
			// leaves the list empty.
			if (list != null)
			{
				list.Clear();
			}
			else
			{
				list = new List<EzAppSettingKeyValues>();
			}

			if (!File.Exists(this.filePath))
				return;

			using (TextReader tr = new StreamReader(this.filePath))
			{
				string line = tr.ReadLine();
				while (line != null)
				{
					// The line splits at the first '=', so "a=b=c" gives key "a" and value "b=c";
					// lines without '=' are skipped.
					int indexValueEql = line.IndexOf('=');
					if (indexValueEql < 0)
					{
						line = tr.ReadLine();
						continue;
					}

					EzAppSettingKeyValues appsettings = new EzAppSettingKeyValues();

					string lineValue = line.Substring(indexValueEql + 1);
					string lineVariable = line.Substring(0, indexValueEql);

					appsettings.varName = lineVariable;
					appsettings.varValue = lineValue;
					
					list.Add(appsettings);
					line = tr.ReadLine();
				}
				tr.Close();
			}

		}


		public void save()
		{
			// Writing the empty list of a failed load would wipe the settings still in the file.
			if (loadFailed)
				throw new IOException("Settings were not loaded from " + filePath + ", so they are not overwritten.");
			// The file is rewritten from the list on each save.
			using (TextWriter tw = new StreamWriter(filePath))
			{
				foreach (EzAppSettingKeyValues ekv in list)
				{
					tw.WriteLine(ekv.varName + "=" + ekv.varValue);
				}
				tw.Flush();
				tw.Close();
			}
		}

	}

}
