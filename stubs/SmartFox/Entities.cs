// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Entities): the client's view of rooms and users.
using System.Collections.Generic;

namespace Sfs2X.Entities
{
	public interface Room
	{
		int Id { get; }

		string Name { get; }
	}

	public interface User
	{
		int Id { get; }

		string Name { get; }
	}

	/// <summary>
	/// A room as one client sees it: one instance per room id for the life of the client, holding
	/// the users the client knows to be in it.
	/// </summary>
	public class SFSRoom : Room
	{
		private readonly int id;
		private readonly string name;
		private readonly List<User> users = new List<User>();

		public SFSRoom(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public List<User> UserList
		{
			get { return users; }
		}

		/// <summary>
		/// True while the client's own user is in the room.
		/// </summary>
		public bool IsJoined { get; internal set; }

		public override string ToString()
		{
			return "[Room: " + name + ", Id: " + id + "]";
		}
	}

	public class SFSUser : User
	{
		private readonly int id;
		private readonly string name;

		public SFSUser(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			return "[User: " + name + ", Id: " + id + "]";
		}
	}
}
