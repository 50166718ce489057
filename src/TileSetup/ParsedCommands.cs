/*
 * Holds the commands parsed from one story file, in file order, labelled with the path of the file
 * they were read from.
 */
using System.Collections.Generic;

namespace TileSetup {
	public class ParsedCommands
	{
		public string storyName;
		public List<ICameraCommand> commands;

		public ParsedCommands(string storyName)
		{
			this.storyName = storyName;
			this.commands = new List<ICameraCommand>();
		}
	}
}
