using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ink.Runtime;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;

public class Serializer
{
	enum Mode
	{
		none,
		save,
		load
	}

	Mode mode = Mode.none;

	const int VERSION = 1;

	public bool IsLoading
	{
		get
		{
			return mode == Mode.load;
		}
	}

	public bool IsSaving
	{
		get
		{
			return mode == Mode.save;
		}
	}

	public bool SaveExists
	{
		get
		{
			return PlayerSaveManager.HasSave() && (WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.None
													|| WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuild
													|| WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildIgnoringSave
													|| WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.SimulateBuildButUseSelectedStoryAsMain
													|| WanderlustEditorSetup.GetDebugEditorGameMode() == DebugEditorGameMode.ContinueFromSave);
		}
	}

	string saveName;

	public void BeginSave(string name)
	{
		this.mode = Mode.save;
		this.saveName = name;
		this.BeginGroup(name);
		PlayerSaveManager.SetInt("save", 1);
	}

	public void EndSave()
	{
		this.EndGroup();

#if !UNITY_WEBGL	// causes the game to freeze
		PlayerSaveManager.Save(saveName, true);
#endif
		this.mode = Mode.none;
	}

	public IEnumerator BeginLoad( string name, bool loadRequired )
	{
		this.mode = Mode.load;

		if ( loadRequired )
		{
			Debug.Log( "[load game] ...load async..." );
			yield return MonoSingleton<Main>.Instance.StartCoroutine( PlayerSaveManager.LoadAsync( name, true, null ) );
			Debug.Log( "[load game] ...load async finished..." );
		}

		this.BeginGroup( name );
	}

	public void EndLoad()
	{
		this.EndGroup();
		this.mode = Mode.none;
	}

	List<string> groups = new List<string>();

	public void BeginGroup(string group)
	{
		groups.Add(group);
	}

	public void EndGroup()
	{
		if(IsLoading)
		{
			Debug.Log("loaded group: "+GetPath(""));
		}
		groups.RemoveAt(groups.Count - 1);
	}

	string GetPath(string id)
	{
		StringBuilder sb = new StringBuilder();
		foreach(var group in groups)
		{
			sb.Append(group).Append("/");
		}
		sb.Append(id);

		return sb.ToString();
	}

	public void Serialize(string id, ref bool val)
	{
		if(mode == Mode.save)
		{
			PlayerSaveManager.SetInt(GetPath(id), val ? 1 : 0);
		}
		else if(mode == Mode.load)
		{
			val = PlayerSaveManager.GetInt(GetPath(id), val ? 1 : 0) == 1;
		}
	}

	public void Serialize(string id, ref int val)
	{
		if(mode == Mode.save)
		{
			PlayerSaveManager.SetInt(GetPath(id), val);
		}
		else if(mode == Mode.load)
		{
			val = PlayerSaveManager.GetInt(GetPath(id), val);
		}
	}

	public void Serialize(string id, ref float val)
	{
		if(mode == Mode.save)
		{
			PlayerSaveManager.SetFloat(GetPath(id), val);
		}
		else if(mode == Mode.load)
		{
			val = PlayerSaveManager.GetFloat(GetPath(id), val);
		}
	}

	public void Serialize(string id, ref string val)
	{
		if(mode == Mode.save)
		{
			PlayerSaveManager.SetString(GetPath(id), val);
		}
		else if(mode == Mode.load)
		{
			val = PlayerSaveManager.GetString(GetPath(id), val);
		}
	}

	public void Serialize(string id, ref StringList val)
	{
		if(mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var s in val) {
				sb.Append(s);
				sb.Append("\n");
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if(mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			foreach (var l in splt) {
				if (l.Length > 0)
					val.Add(l.Trim(new char[] { '\r' }));
			}
		}
	}

	public void Serialize(string id, ref LatLon val)
	{
		if(mode == Mode.save)
		{
			PlayerSaveManager.SetFloat(GetPath(id) + ".lat", val.lat);
			PlayerSaveManager.SetFloat(GetPath(id) + ".lon", val.lon);
		}
		else if(mode == Mode.load)
		{
			val.lat = PlayerSaveManager.GetFloat(GetPath(id) + ".lat", val.lat);
			val.lon = PlayerSaveManager.GetFloat(GetPath(id) + ".lon", val.lon);
		}
	}

	public void Serialize(string id, ref InventoryBag val)
	{
		if (mode == Mode.save)
		{
			PlayerSaveManager.SetString(GetPath(id), val == null ? "" : val.name);
		}
		else if (mode == Mode.load)
		{
			var name = PlayerSaveManager.GetString(GetPath(id), val == null ? "" : val.name);
			if (name != "")
			{
				val = MonoSingleton<Main>.Instance.gameState.inventoryBagTypes.First( (b) => b.name == name );
			}
			else
			{
				val = null;
			}
		}
	}

	public void Serialize(string id, ref Vector3 val)
	{
		if (mode == Mode.save)
		{
			PlayerSaveManager.SetFloat(GetPath(id) + ".x", val.x);
			PlayerSaveManager.SetFloat(GetPath(id) + ".y", val.y);
			PlayerSaveManager.SetFloat(GetPath(id) + ".z", val.z);
		}
		else if (mode == Mode.load)
		{
			val.x = PlayerSaveManager.GetFloat(GetPath(id) + ".x", val.x);
			val.y = PlayerSaveManager.GetFloat(GetPath(id) + ".y", val.y);
			val.z = PlayerSaveManager.GetFloat(GetPath(id) + ".z", val.z);
		}
	}

	public void Serialize(string id, ref Vector2 val)
	{
		if (mode == Mode.save)
		{
			PlayerSaveManager.SetFloat(GetPath(id) + ".x", val.x);
			PlayerSaveManager.SetFloat(GetPath(id) + ".y", val.y);
		}
		else if (mode == Mode.load)
		{
			val.x = PlayerSaveManager.GetFloat(GetPath(id) + ".x", val.x);
			val.y = PlayerSaveManager.GetFloat(GetPath(id) + ".y", val.y);
		}
	}

	public void Serialize(string id, ref Dictionary<string, string> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var kvp in val) {
				sb.Append(kvp.Key);
				sb.Append("\n");
				sb.Append(kvp.Value);
				sb.Append("\n");
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i=0;i<splt.Length-1;i+=2)
			{
				val[splt[i].Trim()] = splt[i+1].Trim();
			}
		}
	}

	public void Serialize( string id, ref List<string> val )
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var str in val)
			{
				sb.Append( str );
				sb.Append( "\n" );
			}
			PlayerSaveManager.SetString( GetPath( id ), sb.ToString() );
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey( GetPath( id ) ))
		{
			var splt = PlayerSaveManager.GetString( GetPath( id ), "" ).Split( new char[] { '\n' } );
			val.Clear();
			foreach (var l in splt)
			{
				if (l.Length > 0)
					val.Add( l );
			}
		}
	}

	public void Serialize(string id, ref AssetBundleWrapper[] val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach(var bundle in val)
			{
				Debug.Log("SERIALIZEBUNDLE Save " + bundle.bundleName + " " + bundle.status + " " + bundle.isLoaded);
				
				sb.Append(bundle.isLoaded ? bundle.bundleName : "");
				sb.Append("\n");
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			for (int i=0;i<Mathf.Min(splt.Length, val.Length);i++)
			{
				var data = splt[i];
				if ( val[i].bundleName != data && data != "")
				{
					if (val[i].status != AssetBundleStatus.unloaded)
					{
						Debug.Log("SERIALIZEBUNDLE Unload " + val[i].bundleName + " " + data);
						WanderlustAssets.UnloadBundle((ResourceGroup) i);
					}
					val[i].bundleName = data;
				}
			}

		}
	}

	public void Serialize(string id, ref GameState.InkVariables val)
	{

		if (mode == Mode.save)
		{

			PlayerSaveManager.SetString(GetPath(id), string.Join("|", val.Keys.ToArray()));
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '|' });
			val.Clear();
			foreach (var q in splt)
			{
				if (q.Length > 0)
				{
					val[q] = MonoSingleton<Main>.Instance.gameState.story.variablesState[q];
				}
					
			}
		}


	}

	public void Serialize(string id, ref Dictionary<string, StateEvent> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, StateEvent> kvp in val)
			{
				sb.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}\n", kvp.Key, kvp.Value.id, kvp.Value.energy, kvp.Value.money, kvp.Value.stress, kvp.Value.time);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if(mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
					string[] eventData = splt[i].Split(new char[] { '|' });
					if(eventData.Length == 1)
					{

					}
					else
					{
						StateEvent se = new StateEvent();
						se.id = eventData[1];
						se.energy = float.Parse(eventData[2]);
						se.money = float.Parse(eventData[3]);
						se.stress = float.Parse(eventData[4]);
						se.time = float.Parse(eventData[5]);
						val[eventData[0]] = se;
					}
					
			}
		}
	}

	public void Serialize(string id, ref List<InventoryCategory> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (InventoryCategory cate in val)
			{
				sb.AppendFormat("{0}|{1}\n", cate.id, cate.name);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] cateData = splt[i].Split(new char[] { '|' });
				if (cateData.Length == 1)
				{

				}
				else
				{
					InventoryCategory cate = new InventoryCategory();
					cate.id = cateData[0];
					cate.name = cateData[1];
					val.Add(cate);
				}
			}
		}
	}

	public void Serialize(string id, ref List<InventoryItem> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (InventoryItem item in val)
			{
				sb.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}\n", item.id, item.name, item.onAcquired, item.price, item.required?"1":"0",item.size,item.timeRequired,item.categoryId,item.extraDescription?"1":"0",item.inactive?"1":"0");
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] itemData = splt[i].Split(new char[] { '|' });
				if (itemData.Length == 1)
				{

				}
				else
				{
					InventoryItem item = new InventoryItem();
					item.id = itemData[0];
					item.name = itemData[1];
					item.onAcquired = itemData[2];
					item.price = int.Parse(itemData[3]);
					item.required = itemData[4]=="1";
					item.size = int.Parse(itemData[5]);
					item.timeRequired = int.Parse(itemData[6]);
					item.categoryId = itemData[7];
					item.extraDescription = itemData[8]=="1";
					item.inactive = itemData[9]=="1";
					val.Add(item);
				}
			}
		}
	}

	public void Serialize(string id, ref List<CameraKey> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (CameraKey ck in val)
			{
				sb.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}\n", ck.t, ck.loc, ck.camparams.latlon.x,ck.camparams.latlon.y,ck.camparams.dist,ck.camparams.rot.x,ck.camparams.rot.y,ck.camparams.rot.z,ck.camparams.transl.x,ck.camparams.transl.y,ck.camparams.transl.z,ck.camparams.vertDistMult);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			if (val == null)
			{
				val = new List<CameraKey>();
			}
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] ckData = splt[i].Split(new char[] { '|' });
				if (ckData.Length >= 12)
				{
					NewGlobeCameraParams ngcp = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
					ngcp.latlon = new LatLon(float.Parse(ckData[2]), float.Parse(ckData[3]));
					ngcp.dist = float.Parse(ckData[4]);
					ngcp.rot = new Vector3(float.Parse(ckData[5]), float.Parse(ckData[6]), float.Parse(ckData[7]));
					ngcp.transl = new Vector3(float.Parse(ckData[8]), float.Parse(ckData[9]), float.Parse(ckData[10]));
					ngcp.vertDistMult = float.Parse(ckData[11]);
					CameraKey ck = new CameraKey { t = Single.Parse(ckData[0]), loc = ckData[1], camparams = ngcp };
					val.Add(ck);
				}
			}
		}
	}

	public void Serialize(string id, ref Dictionary<string, int> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, int> kvp in val)
			{
				sb.AppendFormat("{0}|{1}\n", kvp.Key, kvp.Value);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] kvpData = splt[i].Split(new char[] { '|' });
				if (kvpData.Length >= 2)
				{
					int boolified = int.Parse(kvpData[1]);
					val[kvpData[0]] = boolified;
				}
			}
		}
	}

	public void Serialize(string id, ref GameState.StringLocDict val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var kvp in val)
			{
				sb.AppendFormat("{0}|{1}|{2}\n", kvp.Key, kvp.Value.lat, kvp.Value.lon);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] locData = splt[i].Split(new char[] { '|' });
				if (locData.Length == 1)
				{

				}
				else
				{
					LatLon ll = new LatLon();
					ll.lat = float.Parse(locData[1]);
					ll.lon = float.Parse(locData[2]);
					val[locData[0]] = ll;
				}
			}
		}
	}

	public void Serialize(string id, ref Dictionary<string, Dictionary<string, Main.Audio.DelayedParamData>> val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			//example string
			//event;param,0,1;param,0,0|event;foo,22123,1;
			foreach (var kvp in val)
			{
				
				sb.Append(kvp.Key);
				sb.Append(";");
				foreach (var innerkvp in kvp.Value)
				{
					sb.Append(innerkvp.Key);
					sb.Append(",");
					var innerval = innerkvp.Value;
					sb.Append(innerval.paramValue.ToString(CultureInfo.InvariantCulture));
					sb.Append(",");
					
					sb.Append(innerval.coroutine==null?0:1);
					sb.Append(";");
				}
				sb.Append("|");
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (PlayerSaveManager.HasKey(GetPath(id)))
		{
			val.Clear();
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '|' });
			for (int i = 0; i < splt.Length; i++)
			{
				var subsplt = splt[i].Split(new char[] { ';' });
				if (subsplt.Length > 1)
				{
					var eventpath = subsplt[0];
					val[eventpath] = new Dictionary<string, Main.Audio.DelayedParamData>();
					for (int j = 1; j < subsplt.Length; j++)
					{
						var datsplt = subsplt[j].Split(new char[] { ',' });
						if (datsplt.Length > 1)
						{
							var ident = datsplt[0];
							float paramValue = float.Parse(datsplt[1], CultureInfo.InvariantCulture);
							float coroutineActive = float.Parse(datsplt[2]);
							Main.Audio.DelayedParamData paramdat = new Main.Audio.DelayedParamData();
							paramdat.paramValue = paramValue;
							paramdat.coroutine = null;
							if (coroutineActive > 0.0f )
							{
								Coroutine coroutine = MonoSingleton<Main>.Instance.StartCoroutine(MonoSingleton<Main>.Instance.AudioPlayer.SetDelayedFMODParameter(eventpath, ident, paramValue, coroutineActive));
								paramdat.coroutine = coroutine;
							}
							val[eventpath][ident] = paramdat;
						}
					}
				}
			}
		}
	}

	public void Serialize(string id, ref FloatTween val, AnimationCurve curve)
	{
		if (mode == Mode.save)
		{
			var str = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}",
				val.currentValue, val.startValue, val.targetValue, val.tweening?"1":"0",
				val.tweenTimer!=null? val.tweenTimer.timerState : default(TimerState),
				val.tweenTimer != null ? val.tweenTimer.currentTime : 0,
				val.tweenTimer != null ? (val.tweenTimer.useTargetTime?"1":"0") : "0",
				val.tweenTimer != null ? val.tweenTimer.targetTime : 0,
				val.tweenTimer != null ? val.tweenTimer.currentRepeats : 0,
				val.tweenTimer != null ? val.tweenTimer.targetRepeats : 0,
				val.tweenTimer != null ? (val.tweenTimer.repeatForever ? "1" : "0") : "0");
			PlayerSaveManager.SetString(GetPath(id), str);
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			int i = 0;
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '|' });
			float currentVal = float.Parse(splt[i++]);
			float startValue = float.Parse(splt[i++]);
			float targetValue = float.Parse(splt[i++]);
			bool tweening = splt[i++]=="1";
			if (splt.Length < i + 7)
				return;
			TimerState tstate = (TimerState)Enum.Parse(typeof(TimerState), splt[i++]);
			float currentTime = float.Parse(splt[i++]);
			bool useTargetTime = splt[i++]=="1";
			float targetTime = float.Parse(splt[i++]);
			int currentRepeats = int.Parse(splt[i++]);
			int targetRepeats = int.Parse(splt[i++]);
			bool repeatForever = splt[i++]=="1";

			if (tweening)
			{
				val.Tween(startValue, targetValue, targetTime, curve);
				val.tweenTimer.timerState = tstate;
				val.tweenTimer.useTargetTime = useTargetTime;
				val.tweenTimer.targetTime = targetTime;
				
				val.tweenTimer.currentRepeats = currentRepeats;
				val.tweenTimer.targetRepeats = targetRepeats;
				val.tweenTimer.repeatForever = repeatForever;
				val.tweenTimer.currentTime = currentTime;
			}
			val.currentValue = currentVal;

		}
	}

	public void Serialize(string id, ref DateTime val)
	{
		if(mode == Mode.save)
		{
			long time = val.ToBinary();
			PlayerSaveManager.SetString(GetPath(id), time.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			long t = long.Parse(PlayerSaveManager.GetString(GetPath(id),""));
                val = DateTime.FromBinary(t);
            
        }
        
	}

	public void Serialize(string id, ref PathDesc val)
	{
		if (mode == Mode.save)
		{
			PathDesc path = val;

			Dictionary<string, PathDesc> paths = MonoSingleton<Main>.Instance.gameState.Paths;
			if (paths.ContainsValue( path ))
			{
				string key = paths.First( p => (object)p.Value == (object)path ).Key;
				PlayerSaveManager.SetString( GetPath( id ), key );
			}
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey( GetPath( id ) ))
		{
			string name = PlayerSaveManager.GetString( GetPath( id ), "" );
			val = MonoSingleton<Main>.Instance.gameState.Paths.First( p => p.Key == name).Value;
		}
	}

	public void Serialize(string id, ref GameState.Stringintdict val)
	{
		if (mode == Mode.save)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, int> kvp in val)
			{
				sb.AppendFormat("{0}|{1}\n", kvp.Key, kvp.Value);
			}
			PlayerSaveManager.SetString(GetPath(id), sb.ToString());
		}
		else if (mode == Mode.load && PlayerSaveManager.HasKey(GetPath(id)))
		{
			var splt = PlayerSaveManager.GetString(GetPath(id), "").Split(new char[] { '\n' });
			val.Clear();
			for (int i = 0; i < splt.Length; i++)
			{
				string[] kvpData = splt[i].Split(new char[] { '|' });
				if (kvpData.Length == 1)
				{

				}
				else
				{
					int eventOrBool = int.Parse(kvpData[1]);
					val[kvpData[0]] = eventOrBool;
				}
			}
		}
	}


	public void Serialize<T>(string id, ref T val) where T : struct, IConvertible
	{
		string strName = val.ToString();

		if (mode == Mode.save)
		{
			PlayerSaveManager.SetString(GetPath(id), strName);
		}
		else if(mode == Mode.load)
		{
			val = (T)Enum.Parse(typeof(T), PlayerSaveManager.GetString(GetPath(id), strName));
		}
	}
}
