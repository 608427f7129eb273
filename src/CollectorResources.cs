/// <summary>
/// Holds a resource type with two counts, ValueTotal and Val, set by the constructor or setters;
/// ToString prints all three.
/// </summary>
internal class CollectorResources {
	public CollectorResources( int value_total, int val, ResourceType type ) {
		ValueTotal = value_total;
		Val = val;
		Type = type;
	}

	public int ValueTotal { get; set; }

	public int Val { get; set; }

	public ResourceType Type { get; set; }

	public override string ToString() {
		return string.Format( "[CollectorResources: ValueTotal={0}, Val={1}, Type={2}]", ValueTotal, Val, Type );
	}
}
