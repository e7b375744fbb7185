/*
 * Records where an object sits in a package: its version, offset and sizes, its earlier offset and
 * size, and a list of sections, each an offset with optional bytes.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class sSectObjData
    {
        public int nOffset;
        public Byte[] pData;

        /// <summary>
        /// pData stays null until bytes are assigned.
        /// </summary>
        public sSectObjData(int off) { nOffset = off; pData = null; }
        public sSectObjData(int off, Byte[] data) { nOffset = off; pData = data; }
    }
    public class sUpkSubObjInfo
    {
        //init
        public string strName;
        public int nVersion = 0;
        public int nOffset = 0;
        public int nBytesHeader = 0;
        public int nBytes = 0;
        public int nOffsetOld = 0;
        public int nBytesOld = 0;
        //read-write
        public List<sSectObjData> aDirtySects = new List<sSectObjData>();
        public sUpkSubObjInfo() { }
        public bool IsDirty(DateTime pLmtTime)
        {
            // The time argument is not read, so every call returns true.
            return true;
        }
    }
}
