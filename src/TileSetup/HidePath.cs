/*
 * Hides each named path through the environment when executed and reports finished immediately, so
 * the command has no duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WPM;

namespace TileSetup
{
	public class HidePath : ICameraCommand
	{
		private readonly List<string> paths;

		public static HidePath Parse(List<string> args)
		{
			return new HidePath(args);
		}

		public bool UpdateAndCheckIfFinished(float deltaTime)
		{
			return true;
		}

		public void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe)
		{
			// An empty list hides nothing.
			foreach (string path in paths)
			{
				environment.HidePath(path);
			}
		}
	
		public HidePath(List<string> paths)
		{
			this.paths = paths;
		}

		public override string ToString()
		{
			return $"[HidePath {string.Join(" ", paths)}]";
		}
	}
}
