/*
 * State of one conversion run: the decoded header, the input and output paths, and the ordered
 * list of cut segments.
 */
using System.Collections.Generic;

namespace VelriNo
{
	public class SplittedRawFileInfoHolder
	{
		public List<SplittedRawFileInfo> splited_raw_files { get; set; }
		public RawDataInfo rawDataInfo { get; set; }

		public string firstObsTime { get; set; }
		public string lastObsTime { get; set; }
		public string sourceFileFullPath { get; set; }
		public string convertedFileFullPath { get; set; }
	}
}
