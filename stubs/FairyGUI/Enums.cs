// Stands in for FairyGUI's enums that the game's code sets.
namespace FairyGUI
{
	public enum ButtonMode
	{
		Common,
		Check,
		Radio
	}

	public enum ListSelectionMode
	{
		Single,
		Multiple,
		Multiple_SingleClick,
		None
	}

	public enum ListLayoutType
	{
		SingleColumn,
		SingleRow,
		FlowHorizontal,
		FlowVertical,
		Pagination
	}

	public enum RelationType
	{
		Width,
		Height,
		Size
	}
}
