/*
 * Describes one published version: its four-part number, flags, note and the files to install with
 * their checksums. Major, Minor, Build, Revision, Is_Bg and Note raise PropertyChanged only when
 * the value actually changes, while is_stable and FilesToUpdate are plain auto-properties without
 * notification. Compare orders two versions field by field.
 */
using Elif_2._0.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UpdateManager.Models
{
    public class FileToUpdate
    {
        public string FileName { get; set; }
        /// <summary>
        /// Lowercase hex MD5 without dashes, matching what the updater's hash check produces for
        /// the downloaded file.
        /// </summary>
        public string checksum { get; set; }
    }
    /// <summary>
    /// Modello di dati correlato al file di configurazione su server id informazioni sull'ultima versione disponibile.
    /// </summary>
    public class VersionModel : INotifyPropertyChanged
    {
        private int _major = 1;
        private int _minor;
        private int _build;
        private int _revision;
        private bool _is_bg;
        private string _note;
        public int Major
        {
            get { return _major; }
            set
            {
                if (_major != value)
                {
                    _major = value;
                    NotifyPropertyChanged("Major");
                }
            }
        }
        public int Minor
        {
            get { return _minor; }
            set
            {
                if (_minor != value)
                {
                    _minor = value;
                    NotifyPropertyChanged("Minor");
                }
            }
        }
        public int Build
        {
            get { return _build; }
            set
            {
                if (_build != value)
                {
                    _build = value;
                    NotifyPropertyChanged("Build");
                }
            }
        }
        public int Revision
        {
            get { return _revision; }
            set
            {
                if (_revision != value)
                {
                    _revision = value;
                    NotifyPropertyChanged("Revision");
                }
            }
        }
        public bool Is_Bg
        {
            get { return _is_bg; }
            set
            {
                if (_is_bg != value)
                {
                    _is_bg = value;
                    NotifyPropertyChanged("Is_Bg");
                }
            }
        }
        
        public bool is_stable { get; set; }
        public string Note
        {
            get { return _note; }
            set
            {
                if (_note != value)
                {
                    _note = value;
                    NotifyPropertyChanged("Note");
                }
            }
        }
        /// <summary>
        /// Only the file-name part of each FileName is used for local paths and download URLs; null
        /// means there is nothing to back up or download.
        /// </summary>
        public List<FileToUpdate> FilesToUpdate { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Formats as v followed by the four parts, for example v1.2.0.5.
        /// </summary>
        public override string ToString()
        {
            return String.Format("v{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
        }

        /// <summary>
        /// Describes the argument relative to this instance: GREATER means the argument is the
        /// newer version.
        /// </summary>
        public enum VERSION_COMPARE { GREATER, LOWER, EQUAL }
        public VERSION_COMPARE Compare(VersionModel versionToCompare)
        {
            #region base number comparation
            if (versionToCompare.Major > this.Major) return VERSION_COMPARE.GREATER;
            if (versionToCompare.Major < this.Major) return VERSION_COMPARE.LOWER;

            if (versionToCompare.Minor > this.Minor) return VERSION_COMPARE.GREATER;
            if (versionToCompare.Minor < this.Minor) return VERSION_COMPARE.LOWER;

            if (versionToCompare.Build > this.Build) return VERSION_COMPARE.GREATER;
            if (versionToCompare.Build < this.Build) return VERSION_COMPARE.LOWER;

            if (versionToCompare.Revision > this.Revision) return VERSION_COMPARE.GREATER;
            if (versionToCompare.Revision < this.Revision) return VERSION_COMPARE.LOWER;
            #endregion
            return VERSION_COMPARE.EQUAL;
        }
    }
}
