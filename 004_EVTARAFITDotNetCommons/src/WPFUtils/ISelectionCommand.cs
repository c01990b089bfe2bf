using System.Windows.Input;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	//Which direction is responsible for the handling of isselecting property- the control, or the command?
	//In one respect, a select command as an abstraction handles the control. On the other hand, a control may have navigation
	//e.g. in a Tree - in which case having the select command handle selection is not correct. A tricky situation
	//to handle because a command like Copy can also be issued via menus, but it will have a difference source
	//than what is being selected, unless the Copy command has been attached, and isselecting correctly handles the menus
	public interface ISelectionCommand : ICommand
	{
		bool HandleUISelection { get; }
	}
}
