/*
 * Stores objects as JSON under Application.persistentDataPath. LookupOverride writes source to
 * name.defaults.json and, if name.json exists, fills target in place from it. SaveOverride writes
 * name.json directly. Serialization goes through CreateSerializer, and I/O and Json.NET exceptions
 * are logged and turned into false or null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text;
using UnityEngine;

// Helper to load user-defined JSON files.
public static class UserData
{
	// Load values from a JSON file and queue them up in 'target'.
	public static bool LookupOverride<T>(string name, T source, T target)
	{
		var defaultsPath = GetDefaultPath(name);
		var overridePath = GetOverridePath(name);
		
		// Save 'source' as default data.
		if (!UserData.SaveJson(name, defaultsPath, source))
		{
			// If the defaults cannot be written, the override is never read and target is left
			// unchanged.
			return false;
		}
		
		string json;
		if (File.Exists(overridePath))
		{
			try
			{
				using (var fileStream = new FileStream(overridePath, FileMode.Open))
				using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
				{
					json = streamReader.ReadToEnd();
				}
			}
			catch (Exception e)
			{	
				Debug.LogWarningFormat("UserData: Failed to load override file for {0}", name);
				Debug.LogException(e);
				return false;
			}
			
			return Unserialize(name, target, json);
		}
		
		// When there is no override file, the method returns false and target keeps its current
		// values.
		return false;
	}
	
	// Save an exact copy of an object to its override file.
	public static bool SaveOverride<T>(string name, T source)
	{
		return SaveJson(name, GetOverridePath(name), source);
	}
	
	// Json.NET serializer initialization.
	private static JsonSerializer CreateSerializer()
	{
		var serializer = JsonSerializer.CreateDefault();

		// Use string names for enums.
		serializer.Converters.Add(new StringEnumConverter());

		// Special converter for Unity's default colors.
		serializer.Converters.Add(new UnityColorConverter());
		
		// Ignore extra keys in JSON data.
		serializer.MissingMemberHandling = MissingMemberHandling.Ignore;

		// When a member would loop back to an object already being written, that member is skipped
		// instead of throwing.
		serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
		// With Reuse, Populate fills objects and collections already present in target instead of
		// replacing them, so lists are added to.
		serializer.ObjectCreationHandling = ObjectCreationHandling.Reuse;
		serializer.Formatting = Formatting.Indented;
		
		return serializer;
	}
	
	private static bool SaveJson<T>(string name, string path, T o)
	{
		string json = UserData.Serialize(name, o);
		// Serialize returns null on failure, so nothing is written and any existing file stays as
		// it was.
		if (String.IsNullOrEmpty(json))
		{
			return false;
		}
		
		try
		{
			string directory = Path.GetDirectoryName(path);
			// Creates any missing parent folders and does nothing if the folder already exists.
			Directory.CreateDirectory(directory);
			// FileMode.Create truncates an existing file before writing.
			using (var fileStream = new FileStream(path, FileMode.Create))
			using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
			{
				streamWriter.Write(json);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarningFormat("UserData: Failed to save {0} as {1}", name, path);
			Debug.LogException(e);
			return false;
		}
		
		return true;
	}
	
	private static string Serialize<T>(string name, T o)
	{
		try
		{
			using (var stringWriter = new StringWriter())
			using (var jsonWriter = new JsonTextWriter(stringWriter))
			{
				// Each nesting level is indented by four spaces.
				jsonWriter.Indentation = 4;
				jsonWriter.IndentChar = ' ';
				var serializer = CreateSerializer();
				serializer.Serialize(jsonWriter, o);
				return stringWriter.ToString();
			}
		}
		catch (Exception e)
		{
			Debug.LogWarningFormat("UserData: Failed to serialize {0}", name);
			Debug.LogException(e);
			return null;
		}
	}

	private static bool Unserialize<T>(string name, T o, string json)
	{
		try
		{
			using (var stringReader = new StringReader(json))
			using (var jsonReader = new JsonTextReader(stringReader))
			{
				var serializer = CreateSerializer();
				// Populate writes into o in place. The caller sees the changes only when T is a
				// reference type, because a value-type argument is boxed into a copy here.
				serializer.Populate(jsonReader, o);
			}
			
			return true;
		}
		catch (Exception e)
		{
			Debug.LogWarningFormat("UserData: Failed to unserialize {0}", name);
			Debug.LogException(e);
			return false;
		}
	}
	
	private static string GetDefaultPath(string name)
	{
		// For the name "Settings" this gives Settings.defaults.json, next to the Settings.json
		// override.
		return Path.Combine(Application.persistentDataPath, String.Format("{0}.defaults.json", name));
	}
	
	private static string GetOverridePath(string name)
	{
		return Path.Combine(Application.persistentDataPath, String.Format("{0}.json", name));
	}	
}
