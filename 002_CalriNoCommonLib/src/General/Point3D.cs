namespace CalriNo.CommonLib.General
{
	/// <summary>
	/// A point, or an offset, in three axes.
	/// </summary>
	public class Point3D
	{
		public Point3D(double pdX, double pdY, double pdZ)
		{
			X = pdX;
			Y = pdY;
			Z = pdZ;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}
}
