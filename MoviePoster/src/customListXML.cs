/*
 * Keeps a list of poster entries in memory and mirrors it to an XML file whose "related" root
 * holds "poster" elements, each with id, title, source, webthumbnail and preferreddisplayid
 * children. Each public operation except count first calls getCustomList. That call rereads the
 * file only when its last-write time is newer than the time recorded at the previous load, so
 * outside edits are picked up and repeated reads stay cheap. The add, remove and addRange methods
 * change the list and, when asked, call save, which rewrites the whole file from the list. These
 * methods and save catch failures and return false instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using MoviePosterCommon;

namespace MoviePoster
{
   class customListXML
   {
      /// <summary>
      /// Starts at DateTime.MinValue, so the first getCustomList call on an existing file parses
      /// it.
      /// </summary>
      DateTime lastUpdated;
      string customListFile;
      System.Collections.Generic.List<posterListObject> list;
      public customListXML(string path, bool create = true)
      {
         // With create false and no file, nothing is made and getCustomList later returns the
         // empty list.
         if (!File.Exists(path) & create)
         {
            // Dispose releases the handle File.Create opens, so later reads and saves can open the
            // file.
            File.Create(path).Dispose();
         }
         customListFile = path;
         list = new System.Collections.Generic.List<posterListObject>();
      }
      /// <summary>
      /// Static, so a list file can be removed by path without constructing an instance.
      /// </summary>
      public static void delete(string customListFile)
      {
         if (File.Exists(customListFile))
         {
            try
            {
               // Collection and pending finalizers run before the delete, so any unreachable
               // object still holding the file open releases it first.
               GC.Collect();
               GC.WaitForPendingFinalizers();
               File.Delete(customListFile);
            }
            catch (Exception ex)
            {
               // A failed delete is only logged; callers get no signal.
               PosterController.LogWriter.WriteLine("Failed to delete List" + customListFile + " " + ex.Message);
            }
         }
      }
      /// <summary>
      /// Returns the field itself, not a copy, so callers that change the returned list change the
      /// cached entries too.
      /// </summary>
      public System.Collections.Generic.List<posterListObject> getCustomList()
      {
         if (File.Exists(customListFile))
         {
            DateTime fileLastWritten = File.GetLastWriteTime(customListFile);
            // Example: if the last load saw a write time of 10:00:05 and the file was written at
            // 10:01, it is reparsed; otherwise the cached list is returned as is.
            if (lastUpdated < fileLastWritten)
            {
               // Cleared first so a reload replaces entries instead of appending duplicates.
               list.Clear();
               string file = Path.GetFileNameWithoutExtension(customListFile);
               XmlTextReader xmlReader = new XmlTextReader(customListFile);
               // With no resolver, no external DTDs or entities are fetched while reading.
               xmlReader.XmlResolver = null;
               try
               {
                  while (xmlReader.Read())
                  {
                     try
                     {


                        switch (xmlReader.NodeType)
                        {
                           case XmlNodeType.Element:
                              switch (xmlReader.Name)
                              {
                                 // ReadOuterXml takes the whole "related" subtree and moves the
                                 // reader past it, so its poster elements are not seen again by
                                 // the outer loop.
                                 case "related":
                                    try
                                    {
                                       XmlDocument relatedDoc = new XmlDocument();
                                       relatedDoc.XmlResolver = null;
                                       string content = xmlReader.ReadOuterXml().Replace("\r\n", "");
                                       relatedDoc.LoadXml(content);
                                       // Enumerating the document yields its root element; that
                                       // element's children are the poster elements, and each
                                       // poster's children are the fields. A child that is not an
                                       // element fails the XmlElement cast, and the empty catch
                                       // below then drops the rest of that subtree while keeping
                                       // entries already added.
                                       foreach (XmlElement xEle2 in relatedDoc)
                                       {
                                          foreach (XmlElement xEle in xEle2.ChildNodes)
                                          {

                                             // Fields start as empty strings, so a poster missing
                                             // a child keeps an empty value.
                                             posterListObject p = new posterListObject("","","","","",null);
                                             foreach (XmlElement e in xEle.ChildNodes)
                                             {
                                                // Names are compared lowercased, so "Title" and
                                                // "title" both match; a repeated child overwrites
                                                // the earlier value.
                                                if (e.Name.ToLower() == "id")
                                                {
                                                   p.posterid = e.InnerText;
                                                }
                                                if (e.Name.ToLower() == "title")
                                                {
                                                   p.title = e.InnerText;
                                                }
                                                if (e.Name.ToLower() == "source")
                                                {
                                                   p.source = e.InnerText;
                                                }
                                                if (e.Name.ToLower() == "preferreddisplayid")
                                                {
                                                   p.preferreddisplayid = e.InnerText;
                                                }
                                                if (e.Name.ToLower() == "webthumbnail")
                                                {
                                                   p.webThumbnail = e.InnerText;
                                                }
                                             }
                                             // Every poster element becomes an entry, even one
                                             // without an id; duplicates are not filtered on load.
                                             list.Add(p);

                                          }
                                       }
                                    }
                                    catch
                                    {

                                    }
                                    break;
                              }
                              break;

                        }
                     }
                     catch
                     {
                     }
                  }
               }
               catch (Exception ex)
               {
                  // Read errors are logged, and entries parsed before the error stay in the list.
                  PosterController.LogWriter.WriteLine("Error loading custom list XML: " + ex.Message);
               }
               xmlReader.Close();
               xmlReader.Dispose();
               // Taken from the file, not the clock, so the comparison above uses one time source.
               // It is set even after a failed parse, so a broken file is not reparsed until it is
               // written again.
               lastUpdated = File.GetLastWriteTime(customListFile);
            }
         }
         return list;
      }
      /// <summary>
      /// Does not reload, so it counts whatever the last load or edit left in memory.
      /// </summary>
      public int count()
      {
         return list.Count;
      }
      /// <summary>
      /// Reloads, then makes sure each entry's details are cached, fetching from TMDB with the UHD
      /// and language settings when absent. An entry whose check or fetch throws is left out of the
      /// returned list.
      /// </summary>
      public System.Collections.Generic.List<posterListObject> getPosterDisplayObjectsList(FixedSizedQueue<statusMessage> messageQueue)
      {
         list = getCustomList();
         System.Collections.Generic.List<posterListObject> returnlist = new System.Collections.Generic.List<posterListObject>();
         foreach (posterListObject p in list)
         {
            try
            {
               if (!PosterUtilities.nfo_tools.isCached(p.posterid))
               {
                  PosterUtilities.nfo_tools.cacheMovieFromTMDB(messageQueue, p.posterid, Properties.Settings.Default.preferUHDposters, Properties.Settings.Default.language);
               }
               returnlist.Add(p);
            }
            catch
            {

            }
         }
         return returnlist;
      }
      /// <summary>
      /// Removes every entry with that exact id, on disk only when savechanges is set. It returns
      /// true even when nothing matched.
      /// </summary>
      public bool remove(string imdbid, bool savechanges)
      {
         bool success = true;
         list = getCustomList();

         try
         {
            list.RemoveAll(poid => poid.posterid == imdbid);
            if (savechanges)
            {
               save();
            }
         }
         catch
         {
            success = false;
         }
         return success;
      }
      /// <summary>
      /// Adds an id-only entry when no entry has that id, and saves only in that case. An id that
      /// is already present still returns true.
      /// </summary>
      public bool add(string imdbid, bool savechanges)
      {
         bool success = true;
         list = getCustomList();

         try
         {
            bool found = false;
            foreach (posterListObject poid in list)
            {
               if (poid.posterid == imdbid)
               {
                  found = true;
               }
            }
            if (!found)
            {

               list.Add(new posterListObject(imdbid, "", "", "", "", null));
               if (savechanges)
               {
                  save();
               }
            }
         }
         catch
         {
            success = false;
         }
         return success;
      }
      /// <summary>
      /// Same duplicate check by posterid, but it stores the passed object itself.
      /// </summary>
      public bool add(posterListObject poster, bool savechanges)
      {
         bool success = true;
         list = getCustomList();

         try
         {
            bool found = false;
            foreach (posterListObject poref in list)
            {
               if (poref.posterid == poster.posterid)
               {
                  found = true;
               }
            }
            if (!found)
            {

               list.Add(poster);
               if (savechanges)
               {
                  save();
               }
            }
         }
         catch
         {
            success = false;
         }
         return success;
      }
      /// <summary>
      /// Each added id joins the list before the next one is checked, so repeats in the input are
      /// skipped. Example: list [a], input [a, b, b] gives [a, b]. Here save runs even when nothing
      /// was added.
      /// </summary>
      public bool addRange(System.Collections.Generic.List<string> imdbidlist, bool replaceall, bool savechanges)
      {
         bool success = true;
         list = getCustomList();
         // replaceall empties the list, so the result holds only the input ids.
         if (replaceall)
         {
            list.Clear();
         }
         try
         {
            foreach (string imdbid in imdbidlist)
            {
               bool found = false;
               foreach (posterListObject poref in list)
               {
                  if (poref.posterid == imdbid)
                  {
                     found = true;
                  }
               }
               if (!found)
               {

                  list.Add(new posterListObject(imdbid, "", "", "", "", null));

               }
            }
            if (savechanges)
            {
               save();
            }
         }
         catch
         {
            success = false;
         }
         return success;
      }
      /// <summary>
      /// Input entries with a null or empty posterid are skipped. An item that throws, such as a
      /// null element, is skipped by the inner catch while the others are still added.
      /// </summary>
      public bool addRange(System.Collections.Generic.List<posterListObject> imdbidlist, bool replaceall, bool savechanges)
      {
         bool success = true;
         list = getCustomList();
         if (replaceall)
         {
            list.Clear();
         }
         try
         {
            foreach (posterListObject p in imdbidlist)
            {
               try
               {
                  bool found = false;
                  foreach (posterListObject poref in list)
                  {
                     if (!string.IsNullOrEmpty(poref.posterid) && poref.posterid == p.posterid)
                     {
                        found = true;
                     }
                  }
                  if (!found && !string.IsNullOrEmpty(p.posterid))
                  {

                     list.Add(p);

                  }
               }
               catch
               {

               }

            }
            if (savechanges)
            {
               save();
            }
         }
         catch
         {
            success = false;
         }
         return success;
      }
      /// <summary>
      /// Exact, case-sensitive match against the reloaded list.
      /// </summary>
      public bool contains(string imdbid)
      {
         list = getCustomList();
         bool output = false;
         foreach (posterListObject poref in list)
         {
            if (poref.posterid == imdbid)
            {
               output = true;
            }
         }
         return output;
      }
      /// <summary>
      /// Compares only posterid; the argument must not be null.
      /// </summary>
      public bool contains(posterListObject imdbid)
      {
         list = getCustomList();
         bool output = false;
         foreach (posterListObject poref in list)
         {
            if (poref.posterid == imdbid.posterid)
            {
               output = true;
            }
         }
         return output;
      }
      public bool save()
      {
         bool success = true;

         // When the file is newer than the last load, this reload replaces in-memory changes with
         // the file's contents before writing.
         list = getCustomList();
         try
         {
            XmlDocument doc;
            XmlNode rootNode;
            doc = new XmlDocument();
            // Writes the same shape the reader expects: a "related" root with one "poster" element
            // per entry.
            rootNode = doc.CreateNode(XmlNodeType.Element, "related", null);
            doc.AppendChild(rootNode);

            foreach (posterListObject p in list)
            {
               XmlNode posterNode = doc.CreateNode(XmlNodeType.Element, "poster", null);
               XmlNode DetailNode2 = doc.CreateNode(XmlNodeType.Element, "id", null);
               DetailNode2.InnerText = p.posterid;
               posterNode.AppendChild(DetailNode2);
               DetailNode2 = doc.CreateNode(XmlNodeType.Element, "title", null);
               DetailNode2.InnerText = p.title;
               posterNode.AppendChild(DetailNode2);
               DetailNode2 = doc.CreateNode(XmlNodeType.Element, "source", null);
               DetailNode2.InnerText = p.source;
               posterNode.AppendChild(DetailNode2);
               DetailNode2 = doc.CreateNode(XmlNodeType.Element, "webthumbnail", null);
               DetailNode2.InnerText = p.webThumbnail;
               posterNode.AppendChild(DetailNode2);


               DetailNode2 = doc.CreateNode(XmlNodeType.Element, "preferreddisplayid", null);
               DetailNode2.InnerText = p.preferreddisplayid;
               posterNode.AppendChild(DetailNode2);

               rootNode.AppendChild(posterNode);

            }

            doc.Save(customListFile);
            // The write time is set here but lastUpdated is not. The next getCustomList therefore
            // sees a newer file and reparses what was just saved.
            File.SetLastWriteTime(customListFile, DateTime.Now);
         }
         catch (Exception e)
         {
            success = false;
            // Failure is logged with the path, and false is returned.
            PosterController.LogWriter.WriteLine("Error saving posterlistxml: " + customListFile + " : " + e.Message);
         }
         return success;
      }
   }
}
