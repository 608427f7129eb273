/// <summary>
/// Builds the visit action with fixed base values, sending visit_uid and an is_bot flag that
/// defaults to false.
/// </summary>
public class VisitAction : ActionBase {
	public VisitAction( string visit_uid, bool is_bot = false ) : base(40101, -1, 1, 0) {
       
		AddParameter( "visit_uid", visit_uid );
		AddParameter( "is_bot", is_bot );

    }
    
    public override string ActionName {
    	get	{
    		return "visit";
    	}
    }
}
