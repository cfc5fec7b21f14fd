// Stands in for the host analysis program, which loads this import filter and can't be had here.
// It makes the host's calls in the host's order and prints what they return.
using System;

namespace Evvivo.Vr24Importer.Example
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: Vr24Example.exe <file.hdr|file.dat>");
				return 2;
			}
			Vr24Importer importer = Vr24Importer.Instance();
			Console.WriteLine($"Format: {importer.FormatName} ({importer.DefinedExtension}), {importer.FormatComment}, count {importer.FormatCount}");
			bool loaded = importer.LoadData(args[0]);
			Console.WriteLine($"Loaded: {loaded}");
			if (!loaded)
			{
				return 1;
			}
			Console.WriteLine($"Enabled channels: {importer.EnabledFamosDataCount()}");
			foreach (FamosDataEx data in importer.GetEnabledFamosData())
			{
				Console.WriteLine($"ChannelID {data.ChannelID}: ChannelName {data.ChannelName}, Comment {data.Comment}, FileName {data.FileName}");
				Console.WriteLine($"  UnitX {data.UnitX}, UnitY {data.UnitY}, DeltaX {data.DeltaX}, SlopeY {data.SlopeY}, OffsetX {data.OffsetX}, OffsetY {data.OffsetY}");
				Console.WriteLine($"  TriggerTime {data.TriggerTime}, SamplingCount {data.SamplingCount}");
				Console.WriteLine($"  Samples: {string.Join(" ", importer.GetSamplingData(data.ChannelID))}");
			}
			return 0;
		}
	}
}
