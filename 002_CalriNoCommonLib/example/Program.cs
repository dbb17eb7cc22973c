using System;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.CommonLib.Example
{
	/// <summary>
	/// Loads the laser .cfg file named on the command line and prints its XML and the length of
	/// its bytes block.
	/// </summary>
	class Program
	{
		static int Main(string[] pstrArgs)
		{
			if (pstrArgs.Length != 1)
			{
				Console.WriteLine("usage: mono Example.exe <laser .cfg file>");
				return 1;
			}
			LaserConfigData laserConfig = new LaserConfigData();
			string strUniqueId = laserConfig.FromFile(pstrArgs[0]);
			Console.WriteLine(laserConfig.ToXML(0));
			Console.WriteLine("id: " + strUniqueId);
			Console.WriteLine("bytes: " + laserConfig.ToBytes().Length);
			return 0;
		}
	}
}
