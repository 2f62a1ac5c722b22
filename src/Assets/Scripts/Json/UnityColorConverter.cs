/*
 * Json.NET converter for UnityEngine.Color only. It writes and reads the colour through the
 * JsonColor type rather than through Color's own members.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class UnityColorConverter : JsonConverter
{
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		var color = (Color)value;
		var obj = new JsonColor(color);
		serializer.Serialize(writer, obj);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		var obj = serializer.Deserialize<JsonColor>(reader);
		return obj.ToUnityColor();
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Color);
	}
}
