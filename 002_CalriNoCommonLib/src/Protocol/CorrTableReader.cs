using System.Collections;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// A correction table: the list of Point3D offsets.
	/// </summary>
	public class CorrTableReader
	{
		public string Type { get { return "CorrTableData"; } }
		public string Version { get { return "1.0"; } }
		public ArrayList CorrectOffsets { get; } = new ArrayList();

		public int TotalPoints
		{
			get { return CorrectOffsets.Count; }
		}

		public object this[int piIndex]
		{
			get { return CorrectOffsets[piIndex]; }
		}
	}
}
