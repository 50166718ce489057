/*
 * Moves the loaded FMOD banks from the option named by currentSwitch to the option named by the
 * given id, and blocks until loading ends. Banks shared by both options stay loaded, while the
 * rest are unloaded or loaded. The static Switch routes the call to the scene's switcher, and an
 * empty string stands for no option.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using FMODUnity;

[Serializable]
public class SoundBankParams
{
	public string		name;
	public StudioBankLoader	studioBankLoader;
}

public class SoundBankSwitcher : MonoBehaviour
{
	public SoundBankParams[] options;
	public string	currentSwitch = "";
	
	public static void	Switch(string id)
	{
		var switcher = GameObject.FindObjectOfType<SoundBankSwitcher>();
		
		if (switcher)
			switcher.SwitchInternal(id);
	}

	private void	Awake()
	{
		currentSwitch = "";
	}
	
	private void	SwitchInternal(string id)
	{
		Debug.Log("[fmod] switch to " + id);
		
		var unloadBanks = new List<string>();
		var loadBanks = new List<string>();
		
		if (currentSwitch != "")
		{
			var prevSwitchBanks = Array.Find(options, o => o.name == currentSwitch).studioBankLoader.Banks;
			
			unloadBanks.AddRange(prevSwitchBanks);
		}

		if (id != "")
		{
			var nextSwitchBanks = Array.Find(options, o => o.name == id).studioBankLoader.Banks;
		
			foreach (var nextBank in nextSwitchBanks)
			{
				// A bank in both sets leaves the unload list and is not reloaded; e.g. previous
				// {A,B} and next {B,C} unload A and load C.
				if (unloadBanks.Contains(nextBank))
					unloadBanks.Remove(nextBank);
				else
					loadBanks.Add(nextBank);
			}
		}

		foreach (var unloadBank in unloadBanks)
		{
			try
			{
				RuntimeManager.UnloadBank(unloadBank);
			}
			catch (BankLoadException e)
			{
				Debug.LogException(e);
			}
		}
		
		foreach (var loadBank in loadBanks)
		{
			try
			{
				RuntimeManager.LoadBank(loadBank, false);
			}
			catch (BankLoadException e)
			{
				Debug.LogException(e);
			}
		}
		
		RuntimeManager.WaitForAllLoads();
		currentSwitch = id;
	}
}
