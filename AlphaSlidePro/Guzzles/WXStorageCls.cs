/*
 * Loads word-game items from a text resource embedded in the app assembly and groups them by
 * category, and writes a list of items back out in the same text format. The item dictionary is
 * built lazily: getCatList runs processList on first use, which reads the resource line by line
 * and hands each finished brace block to processAndAddItem. The blocks hold word=hint, soundlink=
 * and category= lines. saveList writes to fileName as a file path, whereas processList looks
 * fileName up as a resource name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlphaSlidePro;
using Xamarin.Essentials;

namespace Guzzles
{
    public class WXStorageCls
    {
        private string fileName;

        /// <summary>
        /// Category name to its items; the "default" key is always added first, so items without a
        /// category have a list to go into.
        /// </summary>
        private Dictionary<string, List<GameItem>> categories;

        /// <summary>
        /// Stays -1 until a version line is parsed, so callers can tell a resource without one.
        /// </summary>
        private int fVersion = -1;

        public WXStorageCls(string fName)
        {
            this.fileName = fName;
        }

        /// <summary>
        /// Parses only once; later calls return the same dictionary, including one holding just the
        /// empty "default" list if the resource was not found.
        /// </summary>
        public Dictionary<string, List<GameItem>> getCatList()
        {
            if (categories == null)
            {
                processList();
            }
            return categories;
        }

		public int getFileContentVersion()
		{
			return fVersion;
		}

		Stream GetStreamFromFile(string filename, string folderName = "sounds")
		{
			var assembly = typeof(App).GetTypeInfo().Assembly;
			return assembly.GetManifestResourceStream("AlphaSlidePro." + folderName + "." + filename);
		}

        void processList()
        {
            this.categories = new Dictionary<string, List<GameItem>>();
            categories.Add("default", new List<GameItem>());
            var stream = GetStreamFromFile(fileName, "words");
			if (stream == null)
			{
				UtilityClasses.Log("processList () failed to obtain stream from fileName in Library");
				return;
			}


			using (TextReader tw = new StreamReader(stream))
            {
                string line = tw.ReadLine();
                line = line.Trim();
                string version = "";

                bool started = false;
                GameItem item = null;
                while (line != null)
                {
                    line = line.Trim();
                    if (!line.StartsWith("#")) { // comment do nothing
                        if (line.StartsWith("version") || line.StartsWith("Version"))
                        {
                            version = UtilityClasses.getLastOctet(line, "=");
                            if (version != null)
                            {
                                // Convert.ToInt32 throws if the text after "=" is not a whole
                                // number.
                                this.fVersion = Convert.ToInt32(version.Trim());
                            }
                        }

                        // The started flag means a second "{" before a "}" is not treated as a new
                        // item.
                        if (line.StartsWith("{") && !started)
                        {
                            item = new GameItem();
                            started = true;
                            //break out line is too small}
                            if (line.Length < 2)
                            {
                                // A bare "{" line carries no word, so the word=hint pair is read
                                // from the next line instead.
                                line = tw.ReadLine();
                            }
                            else
                            {
                                line = line.Substring(1, line.Length - 1); // clip {
                            }

                            if (line != null)
                            {
                                line = line.Trim();
                                var results = line.Split('=');
                                if (results.Length > 1)
                                {
                                    item.word = results[0].Trim();
                                    // Uses the untrimmed hint's length, so "dog= a" gives
                                    // results[1] " a" (length 2) and an empty hint; text after a
                                    // second "=" is dropped by taking only results[1].
                                    if ((!string.IsNullOrWhiteSpace(results[1].Trim())) && results[1].Length > 2)
                                    {
                                        item.hintOrQuestion = results[1];

                                        // Anything from the first colon on is cut off, e.g. "A
                                        // pet:x" becomes "A pet"; the \# to newline swap only
                                        // happens inside this branch.
                                        int colonIndex = item.hintOrQuestion.IndexOf(":");
                                        if (colonIndex > 0)
                                        {
                                            item.hintOrQuestion = item.hintOrQuestion.Substring(0, colonIndex);
                                            if (item.hintOrQuestion.Contains("\\#"))
                                            {
                                                item.hintOrQuestion = item.hintOrQuestion.Replace("\\#", "\n");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        item.hintOrQuestion = "";
                                    }
                                }
                            }
                        }

                        // The same line is still checked for soundlink, category and "}", so a
                        // block's first data line can also carry these keys.
                        var lowerL = line.ToLower();
                        if (lowerL.StartsWith("soundlink"))
                        {
                            item.soundLink = UtilityClasses.getLastOctet(line, "=");
                        }


                        if (lowerL.StartsWith("category"))
                        {
                            item.Category = UtilityClasses.getLastOctet(line, "=");
                        }

						if (line.StartsWith("}"))
						{
							started = false;
							// Items are only stored when their closing brace is seen; a block with
							// no "}" is never added.
							processAndAddItem(item);
						}

                    }

                    line = tw.ReadLine();
                }

            }

        }

        void processAndAddItem(GameItem item)
        {
            List<GameItem> catItemsList = null;
            if (item.Category != null)
            {
                if (!categories.ContainsKey(item.Category))
                {
                    catItemsList = new List<GameItem>();
                    catItemsList.Add(item);
                    categories.Add(item.Category, catItemsList);
                }
                else
                {
                    catItemsList = categories[item.Category];
                    catItemsList.Add(item);
                }
            }
            else
            { //default catergory default
                catItemsList = categories["default"];
                catItemsList.Add(item);
            }
       }

        public void saveList(List<GameItem> list)
        {
            using (TextWriter twr = new StreamWriter(this.fileName))
            {

                twr.WriteLine("version=1");
                twr.WriteLine("# Created with GameItemMaker by Alex Rivers Sept 3rd, 2015");
                foreach (GameItem item in list)
                {
                    twr.WriteLine("{");
                    // A null hint is written as a single space, which reads back as an empty hint
                    // because its length is not above 2.
                    twr.WriteLine(item.word + "=" + ((item.hintOrQuestion != null) ? item.hintOrQuestion : " "));
                    // Sound links of one character or fewer are left out of the file.
                    if ((item.soundLink != null) && (item.soundLink.Length > 1))
                        twr.WriteLine("soundlink=" + item.soundLink); // write name sound for the item
                    if (item.Category != null)
                        twr.WriteLine("category=" + item.Category);
                    twr.WriteLine("}");
                }

                twr.Flush();
                twr.Close();
            }
        }
    }
}
