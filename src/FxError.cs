/*
 * Carries an error's code, domain, message and extra info; the P31Error constructor copies them
 * over, leaving defaults when it is null, and ToString renders the object as JSON through
 * JsonWriter.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Prime31;

public class FxError
{
	#region Fields

		public int code;
		public string domain;
		public string message;
		public Dictionary<string, object> userInfo;

	#endregion

	#region Methods

		public FxError()
		{
		}

		public FxError(P31Error err)
		{
			if(err != null)
			{
				code = err.code;
				domain = err.domain;
				message = err.message;
				userInfo = err.userInfo;
			}
		}

		public override string ToString()
		{
			return JsonWriter.Serialize(this);
		}

	#endregion
}
