/*
 * Uses TableauViewBase as it is, adding no members of its own.
 */
namespace View
{
	public class OpponentFoundationView : TableauViewBase
	{
		
	}
}
