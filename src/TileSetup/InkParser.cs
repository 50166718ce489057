/*
 * Scans an Ink story file line by line and turns tagged lines into camera commands. A line
 * qualifies if it contains '#', '>>>' or a TRAVEL_ route call; it is split into symbols and
 * expanded by InkPreprocessor into every combination of variable and expression values. In each
 * variant, the first symbol selects a command parser by name and the rest become its arguments.
 * Unknown names, and parsers that return null, add nothing. Variables resolve only to values that
 * PreProcessFiles on the shared preprocessor has already collected.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TileSetup
{
	public class InkParser
	{
		private InkPreprocessor preprocessor;

		public static string StripOfQuotationMarks(string s)
		{
			// Strips a quote only when the string both starts and ends with one; the length check
			// keeps a lone '"' unchanged. Example: "\"abc\"" becomes abc.
			if(s.StartsWith("\"") && s.EndsWith("\"") && s.Length > 1)
			{
				return s.Substring(1, s.Length - 2);
			}
			else
			{
				return s;
			}
		}

		public InkParser(InkPreprocessor preprocessor)
		{
			this.preprocessor = preprocessor;
		}

		public ParsedCommands Parse(string filePath)
		{
			var result = new ParsedCommands(filePath);

			using var reader = new StreamReader(filePath);
			string line;
			while((line = reader.ReadLine()) != null)
			{
				if(line.Contains("#") || line.Contains(">>>") || IsTravelRouteNode(line))
				{
					var symbols = ExtractSymbols(line).ToList();
					if(symbols.Count == 0) continue;
					try {
						var symbolVariants = preprocessor.GetSymbolVariants(symbols);
						// A null result means some expression could not be evaluated, so the whole
						// line is skipped.
						if ( symbolVariants==null ) continue;

						foreach(var symbolVariant in symbolVariants)
						{
							var command = ParseCommand(
								symbolVariant[0],
								symbolVariant.Skip(1).ToList());
							if(command != null)
							{
								result.commands.Add(command);
							}
						}
					}
					catch {
						Debug.LogError("Parse error at " + line);
						throw;
					}
				}
			}
			return result;
		}

		private IEnumerable<string> ExtractSymbols(string line)
		{
			if(IsTravelRouteNode(line))
			{
				return ExctractTravelRouteSymbols(line);
			}
			else
			{
				// Every '#' and '>>>' is removed from anywhere in the line, the rest is split on
				// spaces, and empty shards are dropped.
				return DivideArgs(
					line.Replace("#",string.Empty)
					    .Replace(">>>",string.Empty), ' ', new List<string>()).Where(
						    s => !string.IsNullOrEmpty(s)
					    );

			}
		}

		static private IEnumerable<string> ExctractTravelRouteSymbols(string line)
		{
			// Arguments are taken between the first '(' and the first ')', and the command name
			// runs from "TRAVEL_" up to '('. Example: ~ TRAVEL_ROUTE("a", 2) gives
			// ["TRAVEL_ROUTE", "a", "2"].
			var leftParenthesisIndex = line.IndexOf('(');
			var rightParenthesisIndex = line.IndexOf(')');
			var argumentsString = line.Substring(
				leftParenthesisIndex + 1, rightParenthesisIndex - leftParenthesisIndex - 1);

			var defineOrRouteIndex = line.IndexOf("TRAVEL_", StringComparison.Ordinal);
			var commandName = line.Substring(defineOrRouteIndex, leftParenthesisIndex - defineOrRouteIndex);
			var result = new List<string> { commandName };

			return DivideArgs(argumentsString, ',', result);
		}

		/// <summary>
		/// Splits on the separator only outside double quotes and {...} expressions, so "{c:a|b}"
		/// or a quoted "x, y" stays whole. Unquoted whitespace moves the shard start forward by
		/// one; with ',' as the separator, this drops the space after each comma.
		/// </summary>
		static List<string> DivideArgs ( string args, char separator, List<string> result ) {
			bool withinQuote = false;
			bool withinExpression = false;
			int shardIndex = 0;

			for ( int i=0 ; i<args.Length ; i++ ) {
				if ( args[i] == '"') {
					withinQuote = !withinQuote;
				}
				else if ( args[i] == '{') {
					withinExpression = true;
				}
				else if ( args[i] == '}') {
					withinExpression = false;
				}
				else if ( args[i] == separator && !withinQuote && !withinExpression) {
					result.Add(StripOfQuotationMarks(args.Substring(shardIndex, i-shardIndex)));
					shardIndex = i+1;
				}
				else if ( char.IsWhiteSpace(args[i]) && !withinQuote && !withinExpression) {
					shardIndex++;
				}
			}
			// The last shard is always added, so an empty input yields one empty string.
			result.Add(StripOfQuotationMarks(args.Substring(shardIndex, args.Length-shardIndex)));

			return result;
		}

		private bool IsTravelRouteNode(string line)
		{
			return line.Contains("TRAVEL_DEFINE_ROUTE") || line.Contains("TRAVEL_ROUTE");
		}

		private string ExtractSymbol( System.Text.RegularExpressions.Match match )
		{
			return StripOfQuotationMarks(match.Value);
		}

		private ICameraCommand ParseCommand(string name, List<string> args)
		{
			// TRAVEL_ names are matched by substring before the others. "playerlocation" is
			// matched by prefix, so longer names starting with it also reach PlayerLocation.Parse.
			if(IsTravelRouteNode(name))
			{
				return TravelNodesParser.ParseTravelNode(name, args);
			}
			else if(name == "showroute")
			{
				return ShowPath.ParseShowRoute(args);
			}
			else if(name == "showpath")
			{
				return ShowPath.ParseShowPath(args);
			}
			else if(name == "hidepath" || name == "hideroute")
			{
				return HidePath.Parse(args);
			}
			else if(name == "moveplayeronpath")
			{
				return PathMovement.Parse(args);
			}
			else if(name == "centermap")
			{
				return CenterMap.Parse(args);
			}
			else if(name == "centermapslow")
			{
				return CenterMapSlow.Parse(args);
			}
			else if(name.StartsWith("playerlocation"))
			{
				return PlayerLocation.Parse(args);
			}
			else if ( name=="cammodifier" ) {
				return CameraModifier.Parse(args);
			}
			else if ( name=="ui" ) {
				return UICommand.Parse(args);
			}
			return null;
		}		
	}
}
