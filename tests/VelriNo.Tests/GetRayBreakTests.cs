/*
 * The cutting rules of rentelix.GetRayBreak, on a small log held in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using OpenFileDialogueSample;
using VelriNo;
using Xunit;

/// <summary>
/// Each test reads the segments that GetRayBreak records in the holder and the files it writes.
/// </summary>
public class GetRayBreakTests
{
	private static void SetScanState(string name, object value)
	{
		// The scan state lives in private static fields, so it is set through reflection and stays
		// set between tests unless StartScan resets it.
		typeof(rentelix).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
	}

	/// <summary>The state that the Convert handler and process_input_file set before a scan.</summary>
	private static SplittedRawFileInfoHolder StartScan()
	{
		// Without this reset, a scan would resume at the previous test's position and segment
		// count, and add to that test's holder.
		SetScanState("nextPos", 0);
		SetScanState("segmentCount", 0);
		SplittedRawFileInfoHolder holder = new SplittedRawFileInfoHolder { splited_raw_files = new List<SplittedRawFileInfo>() };
		SetScanState("splittedRawFileInfoHolder", holder);
		return holder;
	}

	[Fact]
	public void EachTagClosesTheSegmentSinceThePreviousTag()
	{
		SplittedRawFileInfoHolder holder = StartScan();
		byte[] log = Encoding.ASCII.GetBytes("Type:117\r\nhead<RAYSTR,index:7,name:A,antH:1.5>aaaa"
			+ "<RAYSTP,lat:1.5,lon:2.5,height:3.5>bbbbb<HROSTR,index:8,name:B,antH:1.6>tail");

		// Both tests expect -1 once the scan has run to the end of the log.
		Assert.Equal(-1, rentelix.GetRayBreak(0, log));

		// The first segment is the bytes between RAYSTR and RAYSTP, and the second the bytes from
		// that stop tag to HROSTR; the tail after the last tag is never written.
		Assert.Equal(2, holder.splited_raw_files.Count);
		SplittedRawFileInfo stop = holder.splited_raw_files[0];
		SplittedRawFileInfo moving = holder.splited_raw_files[1];
		Assert.Equal(new[] { 1, 2 }, new[] { stop.id, moving.id });
		Assert.Equal("aaaa", File.ReadAllText(Path.GetTempPath() + "1.tmp"));
		Assert.Equal("bbbbb", File.ReadAllText(moving.rawFileName));
		// recordType 1 is a segment closed by a stop tag and holds both tags' values; 2 is one
		// closed by a start tag and has no stop info.
		Assert.Equal(1, stop.recordType);
		Assert.Equal(new[] { "7", "A", "1.5" }, new[] { stop.rayStrInfo.index, stop.rayStrInfo.name, stop.rayStrInfo.antH });
		Assert.Equal(new[] { "1.5", "2.5", "3.5" }, new[] { stop.rayStpInfo.lat, stop.rayStpInfo.lon, stop.rayStpInfo.height });
		Assert.Equal(2, moving.recordType);
		Assert.Null(moving.rayStpInfo);
		// The segment files sit in the shared temp folder, so the test deletes them itself.
		File.Delete(stop.rawFileName);
		File.Delete(moving.rawFileName);
	}

	[Fact]
	public void ALeadingStopTagOrATagCutByTheEndOfTheLogIsPassedOver()
	{
		// A stop tag before any other tag ends no segment.
		SplittedRawFileInfoHolder holder = StartScan();
		Assert.Equal(-1, rentelix.GetRayBreak(0, Encoding.ASCII.GetBytes("head<HROSTP,lat:1.5,lon:2.5,height:3.5>aaaa<HROSTR,index:8,name:B,antH:1.6>tail")));
		// The aaaa bytes are closed by the later start tag, which makes a single type 2 segment.
		Assert.Equal(2, holder.splited_raw_files.Single().recordType);
		File.Delete(holder.splited_raw_files[0].rawFileName);

		// The log ends inside a tag prefix, or inside a tag before its '>'.
		foreach (string end in new[] { "<HR", "<HROSTR,index:9" })
		{
			holder = StartScan();
			Assert.Equal(-1, rentelix.GetRayBreak(0, Encoding.ASCII.GetBytes("head<HROSTR,index:8,name:B,antH:1.6>aaaa"
				+ "<HROSTP,lat:1.5,lon:2.5,height:3.5>bb" + end)));
			// Each truncated ending leaves only the first segment, the one closed by the stop tag.
			Assert.Equal(1, holder.splited_raw_files.Single().recordType);
			File.Delete(holder.splited_raw_files[0].rawFileName);
		}
	}
}
