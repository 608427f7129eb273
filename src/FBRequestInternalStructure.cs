/*
 * Flattened record of one Facebook request: its id, type, sender and payload fields.
 */
using Prime31;
using System.Linq;


#region data structure
public class FBRequestInternalStructure
{
	public string request_id;
	public EFBRequestsTypes type;
	public string data_uid;
	public string data_replayId;
	public string from;
}
#endregion data structure
