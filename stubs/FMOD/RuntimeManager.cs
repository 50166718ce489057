// Stand-in for FMOD's Unity integration (namespace FMODUnity): banks load and unload by name with a
// use count, events and buses come from their paths; all state, no sound and no bank files.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        static readonly Dictionary<string, int> banks = new Dictionary<string, int>();
        static readonly Dictionary<string, FMOD.Studio.Bus.State> buses = new Dictionary<string, FMOD.Studio.Bus.State>();

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();

        /// Names of the banks loaded now.
        public static IEnumerable<string> LoadedBanks => banks.Keys;

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            banks.TryGetValue(bankName, out int count);
            banks[bankName] = count + 1;
        }

        public static void UnloadBank(string bankName)
        {
            if (!banks.TryGetValue(bankName, out int count)) return;
            if (count > 1) banks[bankName] = count - 1;
            else banks.Remove(bankName);
        }

        /// A new start of the program: no banks loaded, buses as new (UnityHost.Reset).
        internal static void Clear() { banks.Clear(); buses.Clear(); }

        /// Loads finish as soon as they are asked for.
        public static void WaitForAllLoads() { }

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            return new FMOD.Studio.EventInstance(path);
        }

        public static FMOD.Studio.Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out var state)) buses[path] = state = new FMOD.Studio.Bus.State();
            return new FMOD.Studio.Bus { state = state };
        }
    }

    /// Loads its banks in a scene in FMOD; here it only names them.
    public class StudioBankLoader : MonoBehaviour
    {
        public List<string> Banks;
    }

    /// Marks a field as naming FMOD banks (an editor picker in FMOD).
    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute { }

    /// Thrown by FMOD when a bank cannot be loaded; bank loads always succeed here.
    public class BankLoadException : Exception { }
}
