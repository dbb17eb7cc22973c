/*
 * A correction table of 3D offsets that writes itself as XML and compares itself point by point.
 * The header and footer come from XmlHelper with the inherited Type and Version. The body lists
 * every X, then every Y, then every Z, as three comma-separated elements. FileExtension and
 * FromFile are virtual members that return null and do nothing in this class.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
    public class CorrTableData : CorrTableReader, IBaseXmlWriter
    {
        public CorrTableData()
        {
        }

        /// <summary>
        /// XML best set up for agent use, no spaces
        /// </summary>
        public string ToXML()
        {
            return XmlHelper.ToXML(this, 0);
        }

        /// <summary>
        /// XML that for readable for human
        /// </summary>
        public string ToXML(uint puiTabIndent)
        {
            return XmlHelper.ToXML(this, puiTabIndent);
        }
 
        /// <summary>
        /// Return Header paragraph
        /// </summary>
        public string ToXMLHeader()
        {
            return XmlHelper.ToXMLHeader(this);
        }

        /// <summary>
        /// Return Footer paragraph
        /// </summary>
        public string ToXMLFooter()
        {
            return XmlHelper.ToXMLFooter(this);
        }

        /// <summary>
        /// Walks CorrectOffsets once per axis, so position k in each of the three lists belongs to
        /// the same point. Invariant culture keeps '.' as the decimal separator, distinct from the
        /// comma delimiter. Example: points (1,2,0) and (1.5,-2,0) give x-axis "1,1.5", y-axis
        /// "2,-2" and z-axis "0,0". An empty table writes three empty elements.
        /// </summary>
        public void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
        {
            string strIndent = XmlHelper.Indent(puiTabIndent);
            poWrite.WriteWhitespace("\r\n" + strIndent + '\t');

            StringBuilder strX = new StringBuilder();
            foreach (Point3D point in CorrectOffsets)
            {
                if (strX.Length == 0)
                    strX.Append(point.X.ToString(CultureInfo.InvariantCulture));
                else
                    strX.Append("," + point.X.ToString(CultureInfo.InvariantCulture));
            }
            poWrite.WriteElementString("x-axis", strX.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + '\t');

            StringBuilder strY = new StringBuilder();
            foreach (Point3D point in CorrectOffsets)
            {
                if (strY.Length == 0)
                    strY.Append(point.Y.ToString(CultureInfo.InvariantCulture));
                else
                    strY.Append("," + point.Y.ToString(CultureInfo.InvariantCulture));
            }
            poWrite.WriteElementString("y-axis", strY.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + '\t');

            StringBuilder strZ = new StringBuilder();
            foreach (Point3D point in CorrectOffsets)
            {
                if (strZ.Length == 0)
                    strZ.Append(point.Z.ToString(CultureInfo.InvariantCulture));
                else
                    strZ.Append("," + point.Z.ToString(CultureInfo.InvariantCulture));
            }
            poWrite.WriteElementString("z-axis", strZ.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent);
        }

        public void ToXMLHeader(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLHeader(poWrite, Type, Version);
        }

        public void ToXMLFooter(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLFooter(poWrite);
        }
        
        /// <summary>
        /// Requires the same type, the same TotalPoints and equal X, Y and Z at every index through
        /// the indexer. Order matters, and coordinates are compared exactly.
        /// </summary>
        public override bool  Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            CorrTableData specData = obj as CorrTableData;
            if (specData == null)
                return false;

            if (TotalPoints != specData.TotalPoints)
                return false;

            for (int i = 0; i < TotalPoints; i++)
            {
                Point3D pt = this[i] as Point3D;
                Point3D ptObj = specData[i] as Point3D;
                if (pt.X != ptObj.X || pt.Y != ptObj.Y || pt.Z != ptObj.Z)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Folds every coordinate in index order with the 17/37 multiply-add, using the same points
        /// Equals compares, so equal tables hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            int iHash = 17;
            for (int i = 0; i < TotalPoints; i++)
            {
                Point3D pt = this[i] as Point3D;
                iHash = 37 * iHash + pt.X.GetHashCode();
                iHash = 37 * iHash + pt.Y.GetHashCode();
                iHash = 37 * iHash + pt.Z.GetHashCode();
            }
            return iHash;
        }

        /// <summary>
        /// Returns null in this class; derived classes may override it.
        /// </summary>
        virtual public string FileExtension
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Empty in this class; any loading comes from overrides.
        /// </summary>
        virtual public void FromFile(string pstrFileName)
        {
        }
    }
}
