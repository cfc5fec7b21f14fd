/*
 * Imports a recording made of a text header (.hdr) and a binary sample file (.dat) with the same
 * base name, turning it into per-channel Vr24Data objects on one shared instance. LoadData
 * resolves both paths, parses the header keyword by keyword and validates it. It then creates one
 * channel per series with an allocated sample array, and LoadSamplingData fills those arrays from
 * the binary file. Callers then query the enabled channels, or a channel's samples by id. Any
 * failure is shown in a message box and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Evvivo.Vr24Importer
{
	public class Vr24Importer
	{
		/// <summary>
		/// Created on the first call to Instance and returned on every later call.
		/// </summary>
		private static Vr24Importer instance;

		/// <summary>
		/// Keeps the header's series order: entry j is the j-th interleaved value in each frame,
		/// which LoadSamplingData relies on.
		/// </summary>
		private readonly IList<Vr24Data> famosDatas;

		public string FormatName => "TEAC VR-24";

		public string DefinedExtension => "hdr;dat";

		public string FormatComment => "TEAC VR-24 Log";

		public int FormatCount => 1;

		private Vr24Importer()
		{
			famosDatas = new List<Vr24Data>();
		}

		public static Vr24Importer Instance()
		{
			return instance ?? (instance = new Vr24Importer());
		}

		public bool LoadData(string filePath)
		{
			// Cleared first, so channels from a previous file never mix with the ones from this
			// file.
			famosDatas.Clear();
			try
			{
				string headerFile = string.Empty;
				string dataFile = string.Empty;
				CheckFileExtension(filePath, ref headerFile, ref dataFile);
				// Starts from default, so a keyword missing from the header leaves null or zero.
				// Validation or later use then throws, and the catch below handles it.
				Vr24Header vr24Header = default(Vr24Header);
				using (FileStream file = File.OpenRead(headerFile))
				{
					using (StreamReader sr = new StreamReader(file))
					{
						// Peek returns -1 at the end of the stream. Unknown keywords are ignored,
						// and a repeated keyword overwrites its earlier value.
						while (sr.Peek() > -1)
						{
							vr24Header.ReadOneLine(sr);
							switch (vr24Header.Keyword)
							{
							case "DATASET":
								vr24Header.FileName = vr24Header.GetDatasValue();
								break;
							case "VERSION":
								vr24Header.VersionInfo = vr24Header.GetDatasValue();
								break;
							case "SERIES":
								vr24Header.ChannelNames = vr24Header.GetCommaSeparatedDataValues();
								break;
							case "DATE":
								vr24Header.Date = vr24Header.GetDatasValue();
								break;
							case "TIME":
								vr24Header.Time = vr24Header.GetDatasValue();
								break;
							case "RATE":
								vr24Header.Rate = Convert.ToInt32(vr24Header.GetDatasValue());
								break;
							case "VERT_UNITS":
								vr24Header.UnitYs = vr24Header.GetCommaSeparatedDataValues();
								break;
							case "HORZ_UNITS":
								vr24Header.UnitX = vr24Header.GetDatasValue();
								break;
							case "COMMENT":
								// COMMENT keeps every word after the keyword, unlike the
								// single-token keywords.
								vr24Header.Comment = vr24Header.GetDatasLine();
								break;
							case "NUM_SERIES":
								vr24Header.ChannelCount = Convert.ToInt32(vr24Header.GetDatasValue());
								break;
							case "STORAGE_MODE":
								vr24Header.StorageMode = vr24Header.GetDatasValue();
								break;
							case "FILE_TYPE":
								vr24Header.FileType = vr24Header.GetDatasValue();
								break;
							case "SLOPE":
								// Slopes are parsed now; Y offsets stay strings and are converted
								// per channel below.
								vr24Header.Slopes = vr24Header.GetDoubleValues();
								break;
							case "X_OFFSET":
								vr24Header.OffsetX = vr24Header.GetDatasValue();
								break;
							case "Y_OFFSET":
								vr24Header.OffsetYs = vr24Header.GetCommaSeparatedDataValues();
								break;
							case "NUM_SAMPS":
								vr24Header.SamplingCount = Convert.ToUInt32(vr24Header.GetDatasValue());
								break;
							case "DEVICE":
								vr24Header.Device = vr24Header.GetDatasValue();
								break;
							}
						}
						CheckFixedValue(vr24Header);
						// A header with no SERIES line throws NullReferenceException here.
						if (vr24Header.ChannelCount != vr24Header.ChannelNames.Length)
						{
							throw new ArgumentException("Number of channels do not match.");
						}
						// Bytes in one interleaved frame: 4 INTEGER channels give 4 * 2 = 8. An
						// unknown FILE_TYPE throws here.
						long frameSize = (long)vr24Header.ChannelCount * GetSampleSize(vr24Header.FileType);
						// Requires at least SamplingCount whole frames, so an 8000-byte file with
						// 8-byte frames allows up to 1000 samples. A frameSize of zero or less
						// skips the check.
						if (frameSize > 0 && vr24Header.SamplingCount > new FileInfo(dataFile).Length / frameSize)
						{
							throw new InvalidDataException($"Number of samples exceeds data file size.({vr24Header.SamplingCount})");
						}
						// Seconds from the fixed base date to DATE and TIME. Both must match
						// MM-dd-yyyy HH:mm:ss.ff exactly, with two fraction digits, or ParseExact
						// throws.
						double triggerTime = (DateTime.ParseExact(string.Format("{0} {1}", vr24Header.Date, vr24Header.Time), "MM-dd-yyyy HH:mm:ss.ff", CultureInfo.InvariantCulture, DateTimeStyles.None) - new DateTime(1980, 1, 1)).TotalSeconds;
						for (int i = 0; i < vr24Header.ChannelCount; i++)
						{
							string channelName = vr24Header.ChannelNames[i];
							// Channels named CAN or GPS still get arrays and are filled, but the
							// enabled queries skip them.
							bool channelEnabled = channelName != "CAN" && channelName != "GPS";
							Encoding currentEncoding = sr.CurrentEncoding;
							// Slopes, OffsetYs and UnitYs are indexed by i, so each needs at least
							// ChannelCount entries. DeltaX is the sample spacing: RATE 1000 gives
							// 0.001, and RATE 0 gives infinity because this is floating division.
							// The text fields are cut to 255 bytes to fit the 256-character
							// buffers.
							famosDatas.Add(new Vr24Data
							{
								ChannelEnabled = channelEnabled,
								ChannelId = i + 1,
								ChannelName = channelName.CutLeftString(256, currentEncoding),
								Comment = vr24Header.Comment.CutLeftString(256, currentEncoding),
								DeltaX = 1.0 / vr24Header.Rate,
								SlopeY = vr24Header.Slopes[i],
								FileName = filePath,
								OffsetX = Convert.ToDouble(vr24Header.OffsetX, CultureInfo.InvariantCulture),
								OffsetY = Convert.ToDouble(vr24Header.OffsetYs[i], CultureInfo.InvariantCulture),
								TriggerTime = triggerTime,
								UnitX = vr24Header.UnitX.CutLeftString(256, currentEncoding),
								UnitY = vr24Header.UnitYs[i].CutLeftString(256, currentEncoding),
								SamplingDatas = new float[vr24Header.SamplingCount]
							});
						}
					}
				}
				// Opened only after the channels exist, because LoadSamplingData writes into their
				// arrays.
				using (FileStream input = File.OpenRead(dataFile))
				{
					using (BinaryReader br = new BinaryReader(input))
					{
						LoadSamplingData(br, vr24Header);
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception, from a missing file to a bad header value, ends up here as a
				// message and a false result.
				MessageBox.Show(ex.Message, Application.ProductName);
				return false;
			}
			return true;
		}

		public int EnabledFamosDataCount()
		{
			return famosDatas.Count(x => x.ChannelEnabled);
		}

		public FamosDataEx[] GetEnabledFamosData()
		{
			return (from enabledFamosData in famosDatas
				where enabledFamosData.ChannelEnabled
				select enabledFamosData.ToFamosDataEx()).ToArray();
		}

		/// <summary>
		/// Looks up by the 1-based ChannelId set in LoadData, not by list index. Returns null when
		/// no channel has that id.
		/// </summary>
		public float[] GetSamplingData(int channelId)
		{
			return (from famosData in famosDatas
				where famosData.ChannelId == channelId
				select famosData.SamplingDatas).FirstOrDefault();
		}

		/// <summary>
		/// Frames are read sample by sample, each with one value per channel in channel order. With
		/// 2 INTEGER channels, bytes 0-1 are channel 1 sample 0 and bytes 2-3 are channel 2 sample
		/// 0. BinaryReader reads them little-endian. Each raw value is stored as raw * SlopeY +
		/// OffsetY, so raw 100 with slope 0.01 and offset -1 stores 0.
		/// </summary>
		public void LoadSamplingData(BinaryReader br, Vr24Header header)
		{
			Func<int> readSample;
			// LONG reads 32-bit and INTEGER 16-bit signed values, matching GetSampleSize. The type
			// is checked once, before any read.
			if (header.FileType == "LONG")
			{
				readSample = () => br.ReadInt32();
			}
			else
			{
				if (header.FileType != "INTEGER")
				{
					throw new InvalidDataException($"Invalid file type.[{header.FileType}]");
				}
				readSample = () => br.ReadInt16();
			}
			for (int i = 0; i < header.SamplingCount; i++)
			{
				for (int j = 0; j < header.ChannelCount; j++)
				{
					Vr24Data vr24Data = famosDatas[j];
					vr24Data.SamplingDatas[i] = (float)(readSample() * vr24Data.SlopeY + vr24Data.OffsetY);
				}
			}
		}

		/// <summary>
		/// Either file of the pair may be given, and the other path comes from swapping the
		/// extension, so a.HDR yields a.dat. The comparison ignores case. GetExtension returns null
		/// only for a null path; an empty extension throws Invalid extension.
		/// </summary>
		public void CheckFileExtension(string filePath, ref string headerFile, ref string dataFile)
		{
			string extension = Path.GetExtension(filePath);
			if (extension == null)
			{
				throw new FileLoadException("Unknown file extension.");
			}
			if (string.Compare(extension, ".hdr", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				headerFile = filePath;
				dataFile = Path.ChangeExtension(filePath, ".dat");
			}
			else if (string.Compare(extension, ".dat", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				dataFile = filePath;
				headerFile = Path.ChangeExtension(filePath, ".hdr");
			}
			else
			{
				throw new FileLoadException("Invalid extension.");
			}
		}

		/// <summary>
		/// Byte width of one raw sample; it must stay in step with the reader chosen in
		/// LoadSamplingData.
		/// </summary>
		private static int GetSampleSize(string fileType)
		{
			if (fileType == "LONG")
			{
				return sizeof(int);
			}
			if (fileType == "INTEGER")
			{
				return sizeof(short);
			}
			throw new InvalidDataException($"Invalid file type.[{fileType}]");
		}

		/// <summary>
		/// The comparisons are exact and case-sensitive, and a keyword missing from the header
		/// leaves null, which fails its check.
		/// </summary>
		private void CheckFixedValue(Vr24Header header)
		{
			if (header.VersionInfo != "1")
			{
				throw new InvalidDataException($"Version mismatch.({header.VersionInfo})");
			}
			if (header.UnitX != "Sec")
			{
				throw new InvalidDataException($"Invalid time axis unit.({header.UnitX})");
			}
			if (header.StorageMode != "INTERLACED")
			{
				throw new InvalidDataException($"StorageMode mismatch.({header.StorageMode})");
			}
			if (header.Device != "VR-24")
			{
				throw new InvalidDataException($"Device Information mismatch.({header.Device})");
			}
		}
	}
}
