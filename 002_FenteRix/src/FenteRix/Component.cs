/*
 * Tracks, per component type, how many items converted or failed and their summed cost, with a
 * one-line text summary for output.
 */
namespace FenteRix
{
	// Represents an individual component based on CompType
	public class Component
	{
		public string CompType { get; set; }
		public int Converted { get; set; }
		public int Failed { get; set; }
		public double Cost { get; set; }

		public Component(string compType, int converted, int failed, double cost)
		{
			CompType = compType;
			Converted = converted;
			Failed = failed;
			Cost = cost;
		}

		/// <summary>
		/// Count and cost rise together, so Cost is the sum over converted items.
		/// </summary>
		public void AddConverted(double cost)
		{
			Converted++;
			Cost += cost;  // Accumulate the cost
		}

		public void AddFailed()
		{
			Failed++;
		}

		public string DisplayComponent()
		{
			return $"CompType: {CompType}, Converted: {Converted}, Failed: {Failed}, Cost: {Cost}";
		}
	}
}
