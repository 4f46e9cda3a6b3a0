// Stands in for FairyGUI's enums that the game's code sets.
namespace FairyGUI
{
	internal enum ButtonMode
	{
		Common,
		Check,
		Radio
	}

	public enum ListSelectionMode
	{
		Single,
		Multiple_SingleClick,
		None
	}

	public enum ListLayoutType
	{
		SingleColumn,
		FlowHorizontal,
		FlowVertical
	}

	public enum RelationType
	{
		Size
	}
}
