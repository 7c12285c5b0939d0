/*
 * Defines the serializable listing of one folder: its subfolder names and its files, each a
 * FileInfo with name, owner, modification time and a FileTypes flag. The lists are kept internally
 * and exposed to serialization as arrays, so each get returns a new array and each set rebuilds
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class FolderInfo
    {
        #region constructors

        public FolderInfo()
            : this(new List<string>(), new List<FileInfo>()) { }

        /// <summary>
        /// Stores the given lists without copying, so later changes the caller makes to them show
        /// through the properties.
        /// </summary>
        public FolderInfo(List<string> folders, List<FileInfo> files)
        {
            _folders = folders;
            _fileInfoList = files;
        }

        [Flags]
        public enum FileTypes
        {
            None = 0,
            Dashboards = 1,
            Indicators = 2,
            StoredProcesses = 4,
            BirdReports = 8,
            /// <summary>
            /// All sets the low sixteen bits, so it includes every defined flag; combinations work
            /// bitwise, e.g. Dashboards | Indicators is 3.
            /// </summary>
            All = 65535
        }
        #endregion

        #region properties
        [DataMember]
        public FileInfo[] FileInfoList
        {
            get
            {
                return _fileInfoList.ToArray();
            }
            // A null array makes the List constructor throw ArgumentNullException.
            set { _fileInfoList = new List<FileInfo>(value); } 
        }

        [DataMember]
        public string[] Folders
        {
            get
            {
                return _folders.ToArray();
            }
            // Same rule as FileInfoList: a null array throws, and the incoming array is copied
            // into a new list.
            set { _folders = new List<string>(value); }
        }

        #endregion

        #region fields

        List<string> _folders;
        List<FileInfo> _fileInfoList;

        #endregion
    }

    [DataContract]
    public class FileInfo
    {
        #region constructors

        public FileInfo(string displayName, string owner, DateTime modified, FolderInfo.FileTypes ft)
        {
            _displayName = displayName;
            _author = owner;
            _dtModified = modified;
            _ft = ft;
        }
        #endregion

        #region properties
        [DataMember]
        public string DisplayName { 
			get { return _displayName; }
			set { _displayName = value; }
		}

        [DataMember]
        public string Owner { 
			get { return _author; }
			set { _author = value; }
		}

        [DataMember]
        public DateTime LastModified { 
			get { return _dtModified; }
			set { _dtModified = value; }
		}

		[DataMember]
        public FolderInfo.FileTypes FileType { 
			get { return _ft; }
			set { _ft = value; }
		}
        #endregion

        #region fields

        /// <summary>
        /// The only constructor always overwrites this default with its modified argument.
        /// </summary>
        DateTime _dtModified = DateTime.Now;

        string _displayName;
        string _author;
        FolderInfo.FileTypes _ft;
        #endregion
    }
}
