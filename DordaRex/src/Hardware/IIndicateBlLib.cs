namespace DordaRex.Hardware
{
    /// <summary>
    /// Настройки индикации. (Light, SignalType)
    /// </summary>
    public interface IIndicateBlLib
    {
	/// <summary>
	/// Must match what IndicateStuff.Parse sets from the packed mask.
	/// </summary>
	bool IsIndicate { get; set; }
	Light Red 	{ get; set; }
	Light Green 	{ get; set; }
	Light Yellow	{ get; set; }
	Signal Horn	{ get; set; }
    }
}
