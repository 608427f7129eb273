/*
 * Wraps an array of invited ID strings in a single class.
 */
using UnityEngine;
using Prime31;

public class InvitedIDs
{
	public string[] IDs;
}
