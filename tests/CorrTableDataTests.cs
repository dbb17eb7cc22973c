/*
 * Checks that CorrTableData writes its points as one comma-separated list per axis, with numbers
 * that keep a decimal point under a culture that uses a comma. Also checks that Equals and
 * GetHashCode depend on every point and on the count of points.
 */
using System.Globalization;
using System.Threading;
using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Protocol;
using Xunit;

namespace Tests
{
	public class CorrTableDataTests
	{
		/// <summary>
		/// Two points; only the second point's z varies, so tables differ in one value.
		/// </summary>
		private static CorrTableData Table(double pdLastZ)
		{
			CorrTableData table = new CorrTableData();
			table.CorrectOffsets.Add(new Point3D(1, 2, 3));
			table.CorrectOffsets.Add(new Point3D(-4, 5, pdLastZ));
			return table;
		}

		[Fact]
		public void XmlListsEachAxis()
		{
			string strXml = Table(6).ToXML();

			Assert.Contains("<Data type=\"CorrTableData\" version=\"1.0\">", strXml);
			// Each axis lists that coordinate of every point in order: the x values of (1,2,3) and
			// (-4,5,6) give 1,-4.
			Assert.Contains("<x-axis>1,-4</x-axis>", strXml);
			Assert.Contains("<y-axis>2,5</y-axis>", strXml);
			Assert.Contains("<z-axis>3,6</z-axis>", strXml);

			// A decimal comma of the culture would stand for a second point
			CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				strXml = Table(6.5).ToXML();
			}
			finally
			{
				// Restored in finally, so an exception from ToXML can't leave de-DE set for later
				// tests on this thread.
				Thread.CurrentThread.CurrentCulture = oCulture;
			}
			Assert.Contains("<z-axis>3,6.5</z-axis>", strXml);
		}

		[Fact]
		public void EqualsComparesEveryPoint()
		{
			Assert.Equal(Table(6), Table(6));
			Assert.Equal(Table(6).GetHashCode(), Table(6).GetHashCode());
			Assert.NotEqual(Table(6), Table(7));

			CorrTableData longer = Table(6);
			longer.CorrectOffsets.Add(new Point3D(7, 8, 9));
			// Checked both ways round, so a longer list on either side must be unequal.
			Assert.NotEqual(Table(6), longer);
			Assert.NotEqual(longer, Table(6));
		}
	}
}
