/*
 * Describes a remote release as a tree of folders, each with its files, and finds which files of a
 * folder are missing locally.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;

namespace AutoUpdate.Models
{
    public class SyncReleaseFile
    {
        public String path { get; set; }
        public DateTime? last_modified { get; set; }
    }
    public class SyncReleaseModel {

        public String folder_name { get; set; }
        /// <summary>
        /// Returns the remote path of each file absent from dpath, URL-decoding the combined local
        /// path; the list is empty when all the files exist.
        /// </summary>
        public List<String> compareFiles(List<SyncReleaseFile> files, String dpath)
        {
            List<String> toReturn = new List<String>();
            foreach(SyncReleaseFile file in files){
                if (!File.Exists(HttpUtility.UrlDecode(dpath + "\\" + Path.GetFileName(file.path))))
                    toReturn.Add(file.path);
            }
            return toReturn;
        }
        public List<SyncReleaseModel> folders { get; set; }
        = new List<SyncReleaseModel>();

        public List<SyncReleaseFile> files { get; set; }
        = new List<SyncReleaseFile>();
    }
}
