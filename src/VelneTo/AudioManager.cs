using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
/// <summary>
/// Pools a fixed number of AudioSources on this object; sound ids are indexes into that pool and
/// are reused.
/// </summary>
public class AudioManager : MonoBehaviour
{
	[Serializable]
	public class SFX
	{
		public string name;
		public List<AudioClip> clips = new List<AudioClip>();
		public float volume = 0.5f;
	}

	/// <summary>
	/// Set in Awake, so the static API needs one instance awake before any call.
	/// </summary>
	static AudioManager instance;

	public int sourceCount;
	AudioSource[] sources;
	List<Coroutine>[] fadeOperations;
	int currentSource;

	public List<SFX> sfxList;
	public List<SFX> ambList;
	Dictionary<string, SFX> sfxFinder = new Dictionary<string, SFX>();
	Dictionary<string, SFX> ambFinder = new Dictionary<string, SFX>();


	#region API
	void Awake()
	{
		instance = this;

		// sourceCount must be at least 1; GetNewSource takes the index modulo it.
		sources = new AudioSource[sourceCount];
		fadeOperations = new List<Coroutine>[sourceCount];
		for(int i = 0; i < sourceCount; i++)
		{
			sources[i] = gameObject.AddComponent<AudioSource>();
			fadeOperations[i] = new List<Coroutine>();
		}

		sfxFinder.Clear();
		foreach(SFX sfx in sfxList)
		{
			// Dictionary.Add throws on a duplicate name, so every sfx and ambiance name must be
			// unique.
			sfxFinder.Add(sfx.name, sfx);
		}

		ambFinder.Clear();
		foreach(SFX sfx in ambList)
		{
			ambFinder.Add(sfx.name, sfx);
		}
	}

	/// <summary>
	/// Play a sfx using the predefined list in the inspector.
	/// Returns the id of the audio source playing the sfx, use this id to fade then stop the sfx.
	/// </summary>
	/// <param name="s">Name of the sfx</param>
	public static int PlaySFX(string s, bool loop = false)
	{
		return instance.PlaySFX_Internal(s, loop);
	}

	/// <summary>
	/// Play an AudioClip directly (usefull for dynamically loaded sounds).
	/// Returns the id of the audio source playing the sfx, use this id to fade then stop the sfx.
	/// </summary>
	/// <param name="a">The AudioClip to play.</param>
	public static int PlaySFX(AudioClip a, bool loop = false, float fadeDuration = 0.0f)
	{
		return instance.PlaySFX_Internal(a, loop, fadeDuration);
	}


	public static void StopSFX(int id, float duration)
	{
		instance.StopSFX_Internal(id, duration);
	}
	#endregion


	#region internal
	int PlaySFX_Internal(string s, bool loop)
	{
		int id;
		AudioSource source = GetNewSource(out id);
		StopAllFadeOperations(id);

		try
		{
			source.loop = loop;
			// Twice the configured volume, so a volume of 0.5 plays at full level 1.0.
			source.volume = sfxFinder[s].volume * 2.0f;
			source.clip = sfxFinder[s].clips.ToArray().GetRandom(Toolkit.GetRandomIterator());
			source.Play();

			return id;
		}
		catch
		{
			// Any failure above, including an unknown name or an empty clip list, is reported as a
			// missing sfx.
			throw new Exception("SFX does not exist : " + s);
		}
	}

	int PlaySFX_Internal(AudioClip _clip, bool loop = false, float fadeDuration = 0.0f)
	{
		int id;
		AudioSource source = GetNewSource(out id);

		// Cancels fades and a pending stop still running on a reused source, so an old fade-out
		// cannot lower or stop the new sound.
		StopAllFadeOperations(id);

		source.loop = loop;
		source.volume = 0.5f;
		source.clip = _clip;

		fadeOperations[id].Add(
			this.Process(fadeDuration, 0, (i, j) =>
			{
				// Sets volume to half the progress, so a fade-in reaches 0.5 when it ends.
				source.volume = i * 0.5f;
			})
		);

		source.Play();

		return id;
	}

	void StopSFX_Internal(int id, float duration)
	{
		StopAllFadeOperations(id);

		float sVol = sources[id].volume;
		fadeOperations[id].Add(
			this.Process(duration, 0, (i, j) =>
			{
				// Scales the volume captured at the stop each step, so the fade follows a straight
				// line down to 0.
				sources[id].volume = (1.0f - i) * sVol;
			})
		);

		// Stops playback after the fade, leaving the source free for GetNewSource; kept with the
		// fades, so a new sound on this source cancels it.
		fadeOperations[id].Add(this.Schedule(sources[id].Stop, duration));
	}

	void StopAllFadeOperations(int sourceId)
	{
		foreach(Coroutine op in fadeOperations[sourceId])
		{
			StopCoroutine(op);
		}
		fadeOperations[sourceId].Clear();
	}

	/// <summary>
	/// Starts with the slot after the last one used and takes the first source that is not playing.
	/// </summary>
	AudioSource GetNewSource(out int id)
	{
		AudioSource sc;

		int i = sourceCount;
		do
		{
			sc = sources[++currentSource % sourceCount];
			if(!sc.isPlaying) break;
		}
		while(i-- > 0);

		// When every source is busy, the loop goes back to the first slot tried, which will cut
		// off the sound playing there.
		if(i <= 0)
		{
			Debug.LogError("Sound sources overload");
		}

		id = currentSource % sourceCount;
		return sc;
	}
	#endregion
}
}
