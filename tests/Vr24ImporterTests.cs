/*
 * Exercises the VR-24 import filter through the calls a host makes: each test writes a header and
 * data file pair into its own temporary folder, loads it, and checks the channel descriptors and
 * scaled samples the importer hands back. Expected samples follow raw times slope plus offset over
 * the interlaced data, with CAN series left out. Further tests pin down the descriptors' native
 * memory layout, culture-independent header parsing, pairing of .hdr and .dat names, rejected
 * headers, and string cutting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Evvivo.Vr24Importer.Tests
{
	public class Vr24ImporterTests : IDisposable
	{
		// Three channels, the second of them CAN, and an unknown keyword that is skipped.
		private static readonly string[] DefaultHeader =
		{
			"DATASET test", "VERSION 1", "SERIES CH1,CAN,CH3", "DATE 03-15-2020", "TIME 12:00:00.50",
			"RATE 100", "VERT_UNITS V,-,mV", "HORZ_UNITS Sec", "COMMENT two words", "NUM_SERIES 3",
			"STORAGE_MODE INTERLACED", "FILE_TYPE INTEGER", "SLOPE 0.001,1,2", "X_OFFSET 0",
			"Y_OFFSET 0.5,0,-1", "NUM_SAMPS 2", "DEVICE VR-24", "TRIGGER FREE"
		};

		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh GUID-named folder
		/// that Dispose deletes with all its files.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		private readonly Vr24Importer importer = Vr24Importer.Instance();

		public Vr24ImporterTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Writes test.hdr, with the default lines whose keyword a replacement names swapped for
		/// it, and test.dat with the raw samples in sampleSize bytes each; returns the path
		/// without extension.
		/// </summary>
		private string WritePair(int sampleSize, int[] raw, params string[] replacements)
		{
			string basePath = Path.Combine(folder, "test");
			// A replacement is matched by its first word, the keyword, so "NUM_SAMPS 1" takes the
			// place of the default NUM_SAMPS line; the line order stays the same.
			File.WriteAllLines(basePath + ".hdr", DefaultHeader.Select(line =>
				replacements.FirstOrDefault(r => r.Split(' ')[0] == line.Split(' ')[0]) ?? line));
			// Size 2 writes each value as a short and any other size as an int, both in the
			// machine's byte order via BitConverter.
			File.WriteAllBytes(basePath + ".dat", raw.SelectMany(v =>
				sampleSize == 2 ? BitConverter.GetBytes((short)v) : BitConverter.GetBytes(v)).ToArray());
			return basePath;
		}

		[Fact]
		public void LoadsIntegerSamplesThroughDataFile()
		{
			// Interlaced over three series, sample 0 is (1000, 7, 3) and sample 1 is (-2000, 8,
			// -4). CH1 gives 1000 × 0.001 + 0.5 = 1.5 and -1.5; CH3 gives 3 × 2 − 1 = 5 and -4 × 2
			// − 1 = -9.
			string basePath = WritePair(2, new[] { 1000, 7, 3, -2000, 8, -4 });

			Assert.True(importer.LoadData(basePath + ".dat"));

			Assert.Equal(2, importer.EnabledFamosDataCount());
			FamosDataEx[] datas = importer.GetEnabledFamosData();
			// Channel IDs are 1-based series positions, so skipping CAN at position 2 leaves IDs 1
			// and 3.
			Assert.Equal(new[] { 1, 3 }, datas.Select(d => d.ChannelID));
			Assert.Equal(new[] { "CH1", "CH3" }, datas.Select(d => d.ChannelName));
			Assert.Equal(new[] { "V", "mV" }, datas.Select(d => d.UnitY));
			Assert.Equal("two words", datas[0].Comment);
			Assert.Equal(basePath + ".dat", datas[0].FileName);
			Assert.Equal(0.01, datas[0].DeltaX, 12);
			// TriggerTime counts seconds from 1980-01-01 to DATE and TIME; the ".50" in TIME
			// becomes 500 ms.
			Assert.Equal((new DateTime(2020, 3, 15, 12, 0, 0, 500) - new DateTime(1980, 1, 1)).TotalSeconds, datas[1].TriggerTime);
			Assert.Equal(2, datas[1].SamplingCount);
			Assert.Equal(new[] { 1.5f, -1.5f }, importer.GetSamplingData(1));
			Assert.Equal(new[] { 5f, -9f }, importer.GetSamplingData(3));
		}

		[Fact]
		public void HandsDescriptorsOnInTheirNativeLayout()
		{
			Assert.True(importer.LoadData(WritePair(2, new[] { 1, 2, 3 }, "NUM_SAMPS 1") + ".hdr"));
			FamosDataEx data = importer.GetEnabledFamosData()[1];

			// Two ints, five inline strings of 256 characters, five doubles and an int.
			int strings = 8 + 5 * 256 * Marshal.SystemDefaultCharSize;
			Assert.Equal(strings, (int)Marshal.OffsetOf(typeof(FamosDataEx), "DeltaX"));
			// Five doubles of 8 bytes put SamplingCount 40 bytes after DeltaX.
			Assert.Equal(strings + 40, (int)Marshal.OffsetOf(typeof(FamosDataEx), "SamplingCount"));
			IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FamosDataEx)));
			try
			{
				Marshal.StructureToPtr(data, native, false);
				Assert.Equal(3, Marshal.ReadInt32(native));
				Assert.Equal(1, Marshal.ReadInt32(native, 4));
				FamosDataEx copy = (FamosDataEx)Marshal.PtrToStructure(native, typeof(FamosDataEx));
				Assert.Equal("CH3", copy.ChannelName);
				Assert.Equal("mV", copy.UnitY);
				Assert.Equal(1, copy.SamplingCount);
			}
			finally
			{
				Marshal.FreeHGlobal(native);
			}
		}

		[Fact]
		public void LoadsLongSamplesThroughHeaderFile()
		{
			// CH1: 100000 × 0.001 + 0.5 = 100.5. CH3: 70000 × 2 − 1 = 139999.
			string basePath = WritePair(4, new[] { 100000, 0, 70000, -100000, 0, -70000 }, "FILE_TYPE LONG");

			Assert.True(importer.LoadData(basePath + ".hdr"));

			Assert.Equal(new[] { 100.5f, -99.5f }, importer.GetSamplingData(1));
			Assert.Equal(new[] { 139999f, -140001f }, importer.GetSamplingData(3));
		}

		[Theory]
		[InlineData("de-DE")]
		[InlineData("th-TH")]
		public void ReadsTheHeaderAlikeInAnyCulture(string culture)
		{
			string path = WritePair(2, new[] { 1000, 7, 3 }, "NUM_SAMPS 1", "X_OFFSET 0.25") + ".hdr";
			CultureInfo current = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma and th-TH uses the Buddhist calendar, so parsing
			// that followed the current culture would misread "0.25" or the date.
			CultureInfo.CurrentCulture = new CultureInfo(culture);
			try
			{
				Assert.True(importer.LoadData(path));
			}
			finally
			{
				CultureInfo.CurrentCulture = current;
			}

			FamosDataEx data = importer.GetEnabledFamosData()[0];
			Assert.Equal(0.25, data.OffsetX);
			Assert.Equal((new DateTime(2020, 3, 15, 12, 0, 0, 500) - new DateTime(1980, 1, 1)).TotalSeconds, data.TriggerTime);
			Assert.Equal(new[] { 1.5f }, importer.GetSamplingData(1));
			Assert.Equal(new[] { 5f }, importer.GetSamplingData(3));
		}

		[Fact]
		public void FindsTheOtherFileOfThePair()
		{
			string headerFile = null;
			string dataFile = null;

			// The extension is matched without regard to case, and the partner path gets a
			// lower-case extension.
			importer.CheckFileExtension("/rec/a.DAT", ref headerFile, ref dataFile);
			Assert.Equal(("/rec/a.hdr", "/rec/a.DAT"), (headerFile, dataFile));
			importer.CheckFileExtension("/rec/b.Hdr", ref headerFile, ref dataFile);
			Assert.Equal(("/rec/b.Hdr", "/rec/b.dat"), (headerFile, dataFile));
			Assert.Throws<FileLoadException>(() => importer.CheckFileExtension("/rec/a.txt", ref headerFile, ref dataFile));
		}

		[Theory]
		[InlineData("VERSION 2")]
		[InlineData("HORZ_UNITS ms")]
		[InlineData("STORAGE_MODE SEQUENTIAL")]
		[InlineData("DEVICE VR-1")]
		[InlineData("NUM_SERIES 2")]
		[InlineData("NUM_SAMPS 3")]
		[InlineData("FILE_TYPE FLOAT")]
		public void ReportsABadHeaderAndReturnsFalse(string replacement)
		{
			// A good load comes first, so the count of 0 at the end shows that a failed load also
			// drops channels that were loaded earlier.
			Assert.True(importer.LoadData(WritePair(2, new[] { 1, 2, 3, 4, 5, 6 }) + ".hdr"));
			// Each replacement breaks a single header value. For example, NUM_SAMPS 3 no longer
			// matches six values shared by three series.
			string path = WritePair(2, new[] { 1, 2, 3, 4, 5, 6 }, replacement) + ".hdr";
			bool shown = false;

			bool loaded;
			// The message box is modal: a timer closes it once it stands open.
			using (Timer timer = new Timer { Interval = 100 })
			{
				// LoadData blocks in the modal box, and timer ticks are dispatched in the
				// meantime, so shown proves that the box actually appeared.
				timer.Tick += (sender, e) =>
				{
					if (Application.OpenForms.Count > 0)
					{
						Application.OpenForms[0].Close();
						shown = true;
					}
				};
				timer.Start();
				loaded = importer.LoadData(path);
			}

			Assert.False(loaded);
			Assert.True(shown);
			Assert.Equal(0, importer.EnabledFamosDataCount());
		}

		[Fact]
		public void CutLeftStringKeepsAtMostOneByteLessThanItsLength()
		{
			Assert.Equal("abc", "abc".CutLeftString(4, Encoding.ASCII));
			// With length 4 at one byte per ASCII character, at most 3 bytes are kept, so "abcdef"
			// becomes "abc".
			Assert.Equal("abc", "abcdef".CutLeftString(4, Encoding.ASCII));
		}
	}
}
