/*
 * Collects Ink variable values from VAR/CONST declarations and "~ name = value" assignments across
 * files. Every value a name is ever given is kept. GetSymbolVariants later resolves each command
 * symbol as a variable name, a {...} expression or a literal, and returns every combination of the
 * results. If any expression cannot be evaluated, the whole result is null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;

namespace TileSetup
{
	public class InkPreprocessor
	{
		/// <summary>
		/// Assignments append, so each name maps to all of its values in file order, duplicates
		/// included.
		/// </summary>
		private Dictionary<string, List<string>> variables = new Dictionary<string, List<string>>();
		private const string VARIABLE_ASSIGNEMENT_REGEX = @"\s*~\s*(.+) = (.+)";
		/// <summary>
		/// For {cond:a|b}, group 1 is the condition, group 2 the first branch and group 3 the
		/// optional second branch.
		/// </summary>
		private const string CONDITIONAL_EXPRESSION_REGEX = @"{(.+)\:([^\|]+)\|?(.*)}";
		private const string ENUMERATION_EXPRESSION_REGEX = @"{~(.+)[\|(.+)]*}";

		public void PreProcessFiles(List<string> files)
		{
			foreach(var file in files)
			{
				using var reader = new StreamReader(file);
				string line;
				while((line = reader.ReadLine()) != null)
				{
					// The declaration check runs first, so a line containing VAR or CONST anywhere
					// never reaches the assignment check.
					if(IsVariableDefinition(line))
					{
						AddVariable(line);
					}
					else if(IsVariableAssignement(line))
					{
						AddVariableValue(line);
					}
				}
			}
		}

		/// <summary>
		/// Needs a non-empty list. The tail is expanded recursively and each of its variants is
		/// prefixed with every local version, so the first symbol varies fastest. Example: a =
		/// {1,2} and b = {3,4} give [1,3], [2,3], [1,4], [2,4].
		/// </summary>
		public List<List<string>> GetSymbolVariants(List<string> parsedSymbols)
		{
			var result = new List<List<string>>();
			var symbol = parsedSymbols[0];
			List<string> localVersions;
			if(variables.ContainsKey(symbol))
			{
				localVersions = variables[symbol];
			}
			else if(IsAnExpression(symbol))
			{
				localVersions = GetPossibleValues(symbol);
			}
			else 
			{
				localVersions = new List<string> { symbol };
			}

			if ( localVersions==null ) return null;
				
			if(parsedSymbols.Count == 1)
			{
				result.AddRange(localVersions.Select(v => new List<string> { v }).ToList());
				return result;
			}

			var symbolVariants = GetSymbolVariants(parsedSymbols.Tail());
			if ( symbolVariants==null ) return null;

			foreach(var symbolVariant in symbolVariants)
			{
				foreach(var localVersion in localVersions)
				{
					var combinedVersion = new List<string> { localVersion };
					combinedVersion.AddRange(symbolVariant);
					result.Add(combinedVersion);
				}
			}

			return result;
		}

		/// <summary>
		/// Only the first {...} in the symbol is examined, and it is replaced inside the full
		/// symbol. Example: "{flag:a|b}x" gives "ax" and "bx". This regex always reports four
		/// groups, so a second variant is always added; "{c:a}" gives "a" and "". A {name} that is
		/// not conditional is replaced by each stored value of that variable.
		/// </summary>
		public List<string> GetPossibleValues(string expression) {
			int startIndex = expression.IndexOf("{")+1;
			int count = expression.IndexOf("}")-startIndex;
			string expressionInside = expression.Substring(startIndex, count);
			string expressionInBrackets = "{"+expressionInside+"}";

			var match = Regex.Match(expressionInBrackets, CONDITIONAL_EXPRESSION_REGEX);
			if ( match.Success ) {
				var list = new List<string>();
				list.Add( expression.Replace ( expressionInBrackets, match.Groups[2].Value ) );
				if ( match.Groups.Count==4 ) list.Add ( expression.Replace ( expressionInBrackets, match.Groups[3].Value ) );
				return list;
			}
			if(variables.ContainsKey(expressionInside))
			{
				return variables[expressionInside].Select ( v => expression.Replace ( expressionInBrackets, v ) ).ToList();
			}
			Debug.LogWarningFormat("Unable to evaluate expression {0} ({1})", expression, expressionInside);
			return null;
		}

		private bool IsAnExpression(string symbol)
		{
			return symbol.Contains("{") && symbol.Contains("}");
		}

		private void AddVariableValue(string line)
		{
			Match match = Regex.Match(line, VARIABLE_ASSIGNEMENT_REGEX);
			if(match.Success)
			{
				var variableName = match.Groups[1].Value;
				// Surrounding quotes are removed from the value, while the name is kept exactly as
				// captured.
				var variableValue = InkParser.StripOfQuotationMarks(match.Groups[2].Value);
				Debug.LogFormat("Adding {0} = {1}", variableName, variableValue );
				
				if(variables.ContainsKey(variableName))
				{
					variables[variableName].Add(variableValue);
				}
				else
				{
					variables[variableName] = new List<string>() { variableValue };
				}
			}
		}

		private void AddVariable(string line)
		{
			// Only declarations whose value is in double quotes match. The declaration is
			// rewritten as an assignment line, so both forms share one store.
			Match match = Regex.Match(line, @"[VAR|CONST]+ (.+) = \""(.+)\""");
			if(match.Success)
			{
				AddVariableValue($"~ {match.Groups[1].Value} = {match.Groups[2].Value}");
			}
		}

		private bool IsVariableDefinition(string line)
		{
			return line.Contains("VAR") || line.Contains("CONST");
		}

		private bool IsVariableAssignement(string line)
		{
			return Regex.IsMatch(line, VARIABLE_ASSIGNEMENT_REGEX);
		}
	}
}
