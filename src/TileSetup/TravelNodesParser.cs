/*
 * Maps travel node names to commands by fixed argument positions. The BOTHWAYS form takes its
 * backwards flag from args[0], only the exact text "true", which moves its other arguments one
 * place later. The text-based route uses speed "1". Unknown names return null.
 */
using System.Collections.Generic;

namespace TileSetup {
    public static class TravelNodesParser
    {

	public static ICameraCommand ParseTravelNode(string name, List<string> args)
	{
	    switch (name) {
	    case "TRAVEL_DEFINE_ROUTE":
		return new TravelDefinition (args [0], args [1], args [2], args [3], false);
	    case "TRAVEL_DEFINE_ROUTE_BOTHWAYS":
		return new TravelDefinition (args [1], args [2], args [3], args [4], args [0] == "true");
	    case "TRAVEL_ROUTE":
		return new TravelRoute (args [4], args [6], args [7]);
	    case "TRAVEL_ROUTE_TEXTBASED":
		return new TravelRoute (args [6], args [7]);
	    }
	    return null;
	}
    }
}
