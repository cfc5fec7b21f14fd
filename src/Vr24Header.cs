/*
 * Holds the values of a header where each line starts with a keyword, and splits each line for
 * parsing. ReadOneLine must run first: it splits the line on spaces and makes the first token
 * Keyword. The Get methods then read the tokens after that first one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Evvivo.Vr24Importer
{
	public struct Vr24Header
	{
		private string lineData;

		private string[] datas;

		public string Keyword { get; private set; }

		public string[] ChannelNames { get; set; }

		public string Date { get; set; }

		public string Time { get; set; }

		public int Rate { get; set; }

		public string UnitX { get; set; }

		public string[] UnitYs { get; set; }

		public string Comment { get; set; }

		public double[] Slopes { get; set; }

		public string OffsetX { get; set; }

		public string[] OffsetYs { get; set; }

		public int ChannelCount { get; set; }

		public uint SamplingCount { get; set; }

		public string FileType { get; set; }

		public string FileName { get; set; }

		public string VersionInfo { get; set; }

		public string StorageMode { get; set; }

		public string Device { get; set; }

		public void ReadOneLine(StreamReader sr)
		{
			lineData = sr.ReadLine();
			datas = lineData?.Split(' ');
			Keyword = datas?.First();
		}

		/// <summary>
		/// Returns the token at offset after the keyword, so "RATE 1000" gives "1000". An offset
		/// past the last token throws, and an empty string comes back only when no line was read.
		/// </summary>
		public string GetDatasValue(int offset = 0)
		{
			string[] array = datas?.Skip(1).ToArray();
			if (array != null)
			{
				return array[offset];
			}
			return string.Empty;
		}

		/// <summary>
		/// Rejoins every token after the keyword with single spaces. Runs of spaces survive,
		/// because Split keeps the empty tokens between them.
		/// </summary>
		public string GetDatasLine()
		{
			var source = datas?.Skip(1);
			if (source != null)
			{
				return string.Join(" ", source);
			}
			return string.Empty;
		}

		/// <summary>
		/// Parses each comma item with the invariant culture, so "0.5,2" gives 0.5 and 2.0. A
		/// non-numeric item throws FormatException.
		/// </summary>
		public double[] GetDoubleValues()
		{
			return (from s in GetCommaSeparatedDataValues()
				select Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// Splits only the first token after the keyword, so list items cannot contain spaces.
		/// </summary>
		public string[] GetCommaSeparatedDataValues()
		{
			return GetDatasValue().Split(',');
		}
	}
}
