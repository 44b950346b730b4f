/*
 * Declares report, a delegate type for parameterless methods that return a string.
 */
namespace WebBridgeSimulator.WeatherSensors
{
	public delegate string report();
}
