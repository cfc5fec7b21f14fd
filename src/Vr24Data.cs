/*
 * Holds one imported channel: its descriptive text, its scaling values and its samples, which
 * LoadSamplingData has already scaled. It converts itself to the marshalled FamosDataEx form.
 */
namespace Evvivo.Vr24Importer
{
	internal class Vr24Data
	{
		public int UnitNumber { get; set; }

		public int UnitId { get; set; }

		public short InputRange { get; set; }

		public int ChannelId { get; set; }

		public bool ChannelEnabled { get; set; }

		public string ChannelName { get; set; }

		public string Comment { get; set; }

		public string FileName { get; set; }

		public string UnitX { get; set; }

		public string UnitY { get; set; }

		public double DeltaX { get; set; }

		public double SlopeY { get; set; }

		public double OffsetX { get; set; }

		public double OffsetY { get; set; }

		public double TriggerTime { get; set; }

		/// <summary>
		/// Sized from NUM_SAMPS when the channel is created, and filled in place afterwards.
		/// </summary>
		public float[] SamplingDatas { get; set; }

		/// <summary>
		/// Copies the fields one to one and maps ChannelEnabled to 1 or 0. SamplingCount comes from
		/// the array length, so SamplingDatas must be set. UnitNumber, UnitId and InputRange are
		/// not carried over.
		/// </summary>
		public FamosDataEx ToFamosDataEx()
		{
			return new FamosDataEx
			{
				ChannelID = ChannelId,
				ChannelEnabled = (ChannelEnabled ? 1 : 0),
				ChannelName = ChannelName,
				Comment = Comment,
				DeltaX = DeltaX,
				SlopeY = SlopeY,
				FileName = FileName,
				OffsetX = OffsetX,
				OffsetY = OffsetY,
				TriggerTime = TriggerTime,
				SamplingCount = SamplingDatas.Length,
				UnitX = UnitX,
				UnitY = UnitY
			};
		}
	}
}
