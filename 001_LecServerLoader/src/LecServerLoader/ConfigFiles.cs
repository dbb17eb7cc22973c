/*
 * Merges configuration XML saved in a backup directory into the freshly installed configuration
 * files, one file for each of eight fixed data types. Three parallel arrays, each indexed 0 to 7,
 * hold the type code, the backup-side file name and the new-side file name for each slot.
 * MergeConfigFiles reads both versions of each file, copies every attribute and text value from
 * the old XML over the new one through MergeConfigFile, and writes the result back into the local
 * Config directory. When it reaches the CONTROL slot, it first calls UpdateStorageNames, which
 * reads the names of the remaining files out of the control data and so decides which files later
 * slots open.
 */
using System;
using System.IO;
using System.Xml;
using CalriNoLecSupport;

namespace LecServerLoader
{
    class ConfigFiles
    {
        /// <summary>
        /// The values are not contiguous, so they are only used as codes stored in iFixDataType,
        /// never as array indexes.
        /// </summary>
        public enum eFixDataType
        {
            ADMIN = 0xa,
            CONTROL = 0x5,
            LENS = 0x2,
            LASER = 0x6,
            USER = 0xf,
            CORRECTION = 0xd,
            CORRECTION2 = 0x1000000d,
            PERFORMANCE = 0x10
        };

        public const int FIXDATACOUNT = 8;

        /// <summary>
        /// Parallel to both name arrays; the accessor methods below index all three with the same
        /// i, valid from 0 to FIXDATACOUNT - 1.
        /// </summary>
        int[] iFixDataType =           { (int)eFixDataType.ADMIN, (int)eFixDataType.CONTROL, (int)eFixDataType.LENS,  (int)eFixDataType.LASER, 
												  (int)eFixDataType.USER,  (int)eFixDataType.CORRECTION,  (int)eFixDataType.CORRECTION2, (int)eFixDataType.PERFORMANCE};

        /// <summary>
        /// Slots 2 to 7 in both arrays are overwritten by UpdateStorageNames; slots 0 and 1 keep
        /// these defaults.
        /// </summary>
        string[] strOldStorageName =   { "AdminConfig", "LECControlConfig", "LECLens", "laser00", "LecUser", "NoCorrection",  "NoCorrection", "GlobalConfig" };
        string[] strNewStorageName =   { "AdminConfig", "LECControlConfig", "LECLens", "laser00", "LecUser", "NoCorrection",  "NoCorrection", "GlobalConfig" };



        public eFixDataType FixDataType(int i)
        {
            return ((eFixDataType)iFixDataType[i]);
        }


        public string OldStorageName(int i)
        {
            return (strOldStorageName[i]);
        }

        public string NewStorageName(int i)
        {
            return (strNewStorageName[i]);
        }


        //
        // Function: Merge the values of the old config data into the new config data.
        public void MergeConfigFile(ref string strNewFixData, string strOldFixData)
        {
            int iRowCount = 0;
            string strName = "";
            string strRecord = "";
            bool inRead = false;
            bool inEmpty = false;

            // An empty old document leaves strNewFixData unchanged.
            if (strOldFixData.Length == 0) return;

            StringReader v_sr = new StringReader(strOldFixData);
            XmlTextReader v_xr = new XmlTextReader(v_sr);
            // No external DTD or entity is fetched while the old data is read.
            v_xr.XmlResolver = null;

            while (v_xr.Read())
            {
                switch (v_xr.NodeType)
                {
                    case XmlNodeType.Element:
                        // The previous element becomes the parent record only if it was opened,
                        // was not self-closing, and no text, end tag or other node came in
                        // between; otherwise strRecord keeps its earlier value.
                        if (inRead && !inEmpty) strRecord = strName;
                        if (v_xr.Name != strName)
                        {
                            strName = v_xr.Name;
                            iRowCount = 0;
                        }
                        else
                        {
                            iRowCount++;
                        }

                        inEmpty = v_xr.IsEmptyElement;
                        inRead = true;
                        if (v_xr.HasAttributes)
                        {
                            for (int i = 0; i < v_xr.AttributeCount; i++)
                            {
                                v_xr.MoveToAttribute(i);
                                ECUtils.WriteToXML(ref strNewFixData, iRowCount, strRecord, strName, v_xr.Name, v_xr.Value);
                            }
                        }
                        break;

                    case XmlNodeType.Text:
                        ECUtils.WriteToXML(ref strNewFixData, iRowCount, strRecord, strName, null, v_xr.Value);
                        // After a text node the next element no longer takes the current one as
                        // its record.
                        inRead = false;
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.XmlDeclaration:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.EndElement:
                    case XmlNodeType.EndEntity:
                    default:
                        inRead = false;
                        break;
                }
            }
            v_xr.Close();
            v_sr.Close();
        }


        /// <summary>
        /// The file names for lens, laser, user, both correction files and performance come from
        /// the CONTROL data of each side. The old names are taken from strFixData and the new ones
        /// from strNewFixData.
        /// </summary>
        public void UpdateStorageNames(string strNewFixData, string strFixData)
        {
            ECUtils.ReadFromXML(strFixData, 0, "LensFile", null, out strOldStorageName[2]);
            ECUtils.ReadFromXML(strFixData, 0, "LaserFile", null, out strOldStorageName[3]);
            ECUtils.ReadFromXML(strFixData, 0, "UserFile", null, out strOldStorageName[4]);
            ECUtils.ReadFromXML(strFixData, 0, "CorrFile1", null, out strOldStorageName[5]);
            ECUtils.ReadFromXML(strFixData, 0, "CorrFile2", null, out strOldStorageName[6]);
            ECUtils.ReadFromXML(strFixData, 0, "PerformanceFile", null, out strOldStorageName[7]);
            ECUtils.ReadFromXML(strNewFixData, 0, "LensFile", null, out strNewStorageName[2]);
            ECUtils.ReadFromXML(strNewFixData, 0, "LaserFile", null, out strNewStorageName[3]);
            ECUtils.ReadFromXML(strNewFixData, 0, "UserFile", null, out strNewStorageName[4]);
            ECUtils.ReadFromXML(strNewFixData, 0, "CorrFile1", null, out strNewStorageName[5]);
            ECUtils.ReadFromXML(strNewFixData, 0, "CorrFile2", null, out strNewStorageName[6]);
            ECUtils.ReadFromXML(strNewFixData, 0, "PerformanceFile", null, out strNewStorageName[7]);

            Console.WriteLine("\nUpdatingStorageNames: ");
            for (int i = 0; i < FIXDATACOUNT; i++) System.Console.WriteLine(strOldStorageName[i] + " " + strNewStorageName[i]);
        }


        // Function: Merge the backed-up config files into the new config files.
        public bool MergeConfigFiles(string localDirectory, string strLocalBackupDir, ref string strStatus)
        {
            bool bSuccess = true;
            string strNewFixData = "";
            string strOldFixData = "";

            for (int i = 0; i < FIXDATACOUNT; i++)
            {
                strNewFixData = "";
                strOldFixData = "";

                try
                {
                    // A read failure is logged and clears bSuccess, but the loop goes on with that
                    // side left empty.
                    StreamReader oFile = new StreamReader(localDirectory + "\\Config\\" + strNewStorageName[i] + ".xml");
                    strNewFixData = oFile.ReadToEnd();
                    oFile.Close();
                }
                catch (Exception e)
                {
                    strStatus = "ERROR: reading Config file " + strNewStorageName[i] + ".xml" + "\n" + e.Message;
                    ECUtils.LogWrite(strStatus);
                    bSuccess = false;
                }
               
                try
                {
                    StreamReader oFile = new StreamReader(strLocalBackupDir + "\\Config\\" + strOldStorageName[i] + ".xml");
                    strOldFixData = oFile.ReadToEnd();
                    oFile.Close();
                }
                catch (Exception e)
                {
                    strStatus = "ERROR: reading Config file " + strOldStorageName[i] + ".xml" + "\n" + e.Message;
                    ECUtils.LogWrite(strStatus);
                    bSuccess = false;
                }

                // When only one side could be read, that text is used for both, so the merge just
                // rewrites the same values.
                if (strNewFixData.Length == 0 && strOldFixData.Length == 0) continue;
                if (strNewFixData.Length == 0) strNewFixData = strOldFixData;
                if (strOldFixData.Length == 0) strOldFixData = strNewFixData;

                // An empty name on one side takes the name from the other side, which affects the
                // name the merged file is written under.
                if (strOldStorageName[i].Length == 0)
                {
                    strOldStorageName[i] = strNewStorageName[i];
                }
                else if (strNewStorageName[i].Length == 0)
                {
                    strNewStorageName[i] = strOldStorageName[i];
                }

                // CONTROL sits at index 1, so this runs before slots 2 to 7 are read, and those
                // slots then use the names found in the control files.
                if (iFixDataType[i] == (int)eFixDataType.CONTROL) UpdateStorageNames(strNewFixData, strOldFixData);

                MergeConfigFile(ref strNewFixData, strOldFixData);

                // The merged file is written under the old storage name, overwriting any file of
                // that name in the local Config directory.
                StreamWriter oWriter = new StreamWriter(localDirectory + "\\Config\\" + strOldStorageName[i] + ".xml", false);
                if (oWriter != null)
                {
                    oWriter.AutoFlush = true;
                    oWriter.WriteLine(strNewFixData);
                    oWriter.Flush();
                    oWriter.Close();
                }
            }

            if (!bSuccess)
            {
                strStatus = "WARNING: Some of the Config files are missing and could not be Merged. \nSee Loader.log for more details.";
            } 
            
            return (bSuccess);
        }
    }
}
