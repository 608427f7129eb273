// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): the errors the reader, the coercion and the writer throw.
using System;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonDeserializationException : ArgumentException
	{
		public JsonDeserializationException(string message, int index) : base(message + " (at " + index + ")")
		{
		}
	}

	public class JsonTypeCoercionException : ArgumentException
	{
		public JsonTypeCoercionException(string message) : base(message)
		{
		}

		public JsonTypeCoercionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class JsonSerializationException : InvalidOperationException
	{
		public JsonSerializationException(string message) : base(message)
		{
		}
	}
}
