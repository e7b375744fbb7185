/*
 * Data holder with a name, an integer size and a string-keyed dictionary of sUpkSubObjInfo. The
 * constructor makes the dictionary empty but never null.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    #region class sUpkObjInfo
    public class sUpkObjInfo
    {
	    #region definition

	    public string strName;							// upk obj name
	    public Int32  nNeedSize;						// need realloc size
	    public Dictionary<String, sUpkSubObjInfo> aSubObjs;	// subobj info list

	    public sUpkObjInfo()
	    {
		    strName    = "";
		    nNeedSize  = 0;
		    aSubObjs   = new Dictionary<String, sUpkSubObjInfo>();
	    }

        #endregion definition
    };
    #endregion class sUpkObjInfo
}
