// Stand-in for the FMOD Studio Unity integration: inert events that keep what the scripts set (and refuse a parameter not among those given for their path), and the loaded banks (no audio output).
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_INVALID_PARAM,
		ERR_EVENT_NOTFOUND
	}

	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}
}

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE
	}

	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
	}

	public class ParameterInstance
	{
		public string Name { get; private set; }
		public float Value { get; private set; }

		public ParameterInstance(string name)
		{
			Name = name;
		}

		public RESULT setValue(float value)
		{
			// Any value is stored as given, whereas FMOD clamps a parameter value to the range the
			// parameter defines.
			Value = value;
			return RESULT.OK;
		}

		public RESULT getValue(out float value)
		{
			value = Value;
			return RESULT.OK;
		}
	}

	public class EventInstance
	{
		readonly Dictionary<string, ParameterInstance> _parameters = new Dictionary<string, ParameterInstance>();

		public string Path { get; private set; }
		public bool Started { get; private set; }
		public bool Stopped { get; private set; }
		public bool Released { get; private set; }
		public float Volume { get; private set; } = 1f;
		public IReadOnlyDictionary<string, ParameterInstance> Parameters { get { return _parameters; } }
		internal string[] DefinedParameters;

		public EventInstance(string path)
		{
			Path = path;
		}

		public RESULT start()
		{
			Started = true;
			Stopped = false;
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			Stopped = true;
			return RESULT.OK;
		}

		public RESULT setPaused(bool paused)
		{
			// The paused state is not kept, unlike FMOD, where the event pauses and getPaused
			// reports it.
			return RESULT.OK;
		}

		public RESULT release()
		{
			Released = true;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			Volume = volume;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			return RESULT.OK;
		}

		public RESULT getParameter(string name, out ParameterInstance instance)
		{
			if (name == null)
			{
				instance = null;
				return RESULT.ERR_INVALID_PARAM;
			}
			if (DefinedParameters != null && global::System.Array.IndexOf(DefinedParameters, name) < 0)
			{
				instance = null;
				return RESULT.ERR_EVENT_NOTFOUND;
			}
			if (!_parameters.TryGetValue(name, out instance))
			{
				instance = new ParameterInstance(name);
				_parameters.Add(name, instance);
			}
			return RESULT.OK;
		}
	}

	public enum LOAD_BANK_FLAGS
	{
		NORMAL
	}

	// A loaded bank: its path is "bank:/" and its file name without the extension (no file is read).
	public class Bank
	{
		internal System Owner;
		internal string Path;

		public RESULT unload()
		{
			Owner.Banks.Remove(this);
			return RESULT.OK;
		}
	}

	// The Studio system: keeps the loaded banks.
	public class System
	{
		internal readonly List<Bank> Banks = new List<Bank>();

		/// <summary>
		/// Any file name succeeds here, even one that does not exist, and loading the same bank
		/// again adds a second entry. FMOD returns an error in both cases, such as
		/// ERR_FILE_NOTFOUND or ERR_EVENT_ALREADY_LOADED.
		/// </summary>
		public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
		{
			bank = new Bank();
			bank.Owner = this;
			bank.Path = "bank:/" + global::System.IO.Path.GetFileNameWithoutExtension(filename);
			Banks.Add(bank);
			return RESULT.OK;
		}

		public RESULT getBank(string path, out Bank bank)
		{
			bank = Banks.Find(loaded => loaded.Path == path);
			return bank != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
		}
	}
}

public class FMOD_StudioSystem : MonoBehaviour
{
	public struct OneShot
	{
		public string path;
		public Vector3 position;
		public float volume;

		public OneShot(string path, Vector3 position, float volume)
		{
			this.path = path;
			this.position = position;
			this.volume = volume;
		}
	}

	static FMOD_StudioSystem _instance;

	public List<EventInstance> Events { get; } = new List<EventInstance>();
	public List<OneShot> OneShots { get; } = new List<OneShot>();
	public FMOD.Studio.System System { get; } = new FMOD.Studio.System();
	// The parameters that the banks define for an event path (an event whose path is not here takes any name).
	public Dictionary<string, string[]> EventParameters { get; } = new Dictionary<string, string[]>();

	public static FMOD_StudioSystem instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject holder = new GameObject("FMOD_StudioSystem");
				_instance = holder.AddComponent<FMOD_StudioSystem>();
				Object.DontDestroyOnLoad(holder);
			}
			return _instance;
		}
	}

	public EventInstance GetEvent(string path)
	{
		EventInstance created = new EventInstance(path);
		EventParameters.TryGetValue(path, out created.DefinedParameters);
		Events.Add(created);
		return created;
	}

	public void PlayOneShot(string path, Vector3 position, float volume)
	{
		OneShots.Add(new OneShot(path, position, volume));
	}
}

public class FMOD_StudioEventEmitter : MonoBehaviour
{
	public string path;

	public bool Stopped { get; private set; }

	public void Stop()
	{
		Stopped = true;
	}
}
