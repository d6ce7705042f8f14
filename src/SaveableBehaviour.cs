using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Marks a field of a SaveableBehaviour that is written to its save.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SavePropertyAttribute : Attribute
{
}

/// <summary>
/// Restores its [SaveProperty] fields from "TypeName.json" under Application.persistentDataPath in
/// Awake, and writes them there when the application is paused.
/// </summary>
public abstract class SaveableBehaviour : MonoBehaviour
{
	// Only an object that loaded writes, so a destroyed duplicate leaves the save alone.
	private bool isLoaded;

	public virtual JsonConverterCollection ConverterCollection => null;

	private string SavePath => Path.Combine(Application.persistentDataPath, GetType().Name + ".json");

	// Date-like strings stay strings until a field's type asks for a date.
	private JsonSerializerSettings Settings => new JsonSerializerSettings
	{
		Converters = ConverterCollection ?? new JsonConverterCollection(),
		DateParseHandling = DateParseHandling.None
	};

	/// <summary>
	/// Fields are read and written directly, private ones and those of base classes included.
	/// </summary>
	private IEnumerable<FieldInfo> SaveFields()
	{
		for (Type t = GetType(); t != typeof(SaveableBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsDefined(typeof(SavePropertyAttribute), false)) yield return f;
			}
		}
	}

	protected virtual void Awake()
	{
		isLoaded = true;
		if (!File.Exists(SavePath))
		{
			OnFirstLoad();
			return;
		}

		JsonSerializerSettings settings = Settings;
		var save = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(SavePath), settings);
		JsonSerializer serializer = JsonSerializer.Create(settings);
		foreach (FieldInfo f in SaveFields())
		{
			if (save.TryGetValue(f.Name, out JToken value)) f.SetValue(this, value.ToObject(f.FieldType, serializer));
		}
		OnLoadComplete();
	}

	/// <summary>
	/// Runs instead of loading when there is no save yet.
	/// </summary>
	public virtual void OnFirstLoad()
	{
	}

	public virtual void OnLoadComplete()
	{
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (!isPaused || !isLoaded) return;

		if (this is SaveMetaData metaData) metaData.saveTime = DateTime.Now;
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SavePath, JsonConvert.SerializeObject(SaveFields().ToDictionary(f => f.Name, f => f.GetValue(this)), Formatting.Indented, Settings));
	}
}
