namespace WeatherCenterProtocolData
{
	/// <summary>
	/// Identifies a group of protocol data. Values 1..7 are ordered stages; 255 marks an invalid
	/// group.
	/// </summary>
	public enum WCProtocolDataGroups
	{ 
		unInitailized =	        0, //must be done		
		maxMinDay =				1, //Optional will be received and placed
		maxMinHistory	=		2, //Optional will be received and placed
		timeLastRecord =		3, //May need internalized with time
		intervalData =			4, //Will require internalization
		CurrenetTime =			5, //Needed for internal processing 
		currentRecord =			6, //Will require internalization
		AllRecordsComplete =	7, 
		invalid	= 255
	}
}
