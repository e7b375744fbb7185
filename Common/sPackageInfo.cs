using System;
using System.Collections.Generic;

namespace Common
{
	#region class sPackageInfo
	/// <summary>
	/// nLength of exactly -1 marks a deleted file. The parameterless constructor leaves aObjs null
	/// and nLength 0, while the other constructors create the map.
	/// </summary>
	public class sPackageInfo
	{
		#region definition

		// file full path, current file name
		public string strFile = string.Empty;

		// relative path to MSKY_ROOT
		public string strRelDir = string.Empty;

		// dirty range lock by main window
		public sUpkSubObjRange dirtyRange = new sUpkSubObjRange(-1, -1);

		// <> file length, -1=deleted
		public Int64 nLength;

		// objs
		public Dictionary<String, sUpkObjInfo> aObjs;

		public sPackageInfo()
		{

		}

		// constructor
		public sPackageInfo(string file, string dir)
		{
			strFile = file; strRelDir = dir;
			this.nLength = 0;
			aObjs = new Dictionary<String, sUpkObjInfo>();
		}

		// constructor
		public sPackageInfo(string file, string dir, bool deleted)
		{
			strFile = file; strRelDir = dir;
			this.nLength = deleted ? -1 : 0;
			aObjs = new Dictionary<String, sUpkObjInfo>();
		}

		// is deleted
		public bool IsDeleted()
		{
			return (this.nLength == -1);
		}

		#endregion definition
	};
	#endregion class sPackageInfo
}
