/*
 * Holds one reading decoded by QhScale as plain strings, with no parsing or validation of its own.
 */
namespace Ride.hardware.scale.qh
{
	public class WeightMessage
	{
		string tare;
		public string Tare
		{
			get { return tare; }
			set { tare = value; }
		}
		string net;
		public string Net
		{
			get { return this.net; }
			set { this.net = value; }
		}

		public string NetWeight
		{
			get
			{
				// Drops the first character of Net. A null Net throws, and an empty one throws
				// ArgumentOutOfRangeException.
				return this.net.Substring(1, this.net.Length - 1);
			}
		}
		string unit;
		public string Unit
		{
			get { return unit; }
			set { unit = value; }
		}
		string zero_flag;
		public string Zero_flag
		{
			get { return zero_flag; }
			set { zero_flag = value; }
		}
		string gross_flag;
		public string Gross_flag
		{
			get { return gross_flag; }
			set { gross_flag = value; }
		}
		string stab_flag;
		public string Stab_flag
		{
			get { return stab_flag; }
			set { stab_flag = value; }
		}
	}
}
