/*
 * A named model stored under focus_group; the one with id 1 is the server's default.
 */
using GEM;

[GEModelAttribute("focus_group")]
public class FocusGroupModel : GEModel
{
	public const int DEFAULT_FOR_SERVER_ID = 1;

	public FocusGroupModel(int id, string name) : base(id, name)
	{
	}

	public bool IsDefaultForServer
	{
		get
		{
			return Id == DEFAULT_FOR_SERVER_ID;
		}
	}
}
