// Stands in for FairyGUI's text objects (GTextField, GRichTextField, GTextInput, InputTextField): they hold their text
// and colour; nothing is drawn. Carries the modified FairyGUI's InputTextField.ValidateJumpTab.
using UnityEngine;

namespace FairyGUI
{
	public class GTextField : GObject
	{
		string _text = string.Empty;
		Color _color = Color.black;

		public override string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; }
		}

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}
	}

	public class GRichTextField : GTextField
	{
	}

	public class GTextInput : GTextField
	{
		InputTextField _inputTextField;

		public GTextInput()
		{
			_inputTextField = new InputTextField(this);
		}

		public EventListener onChanged { get { return GetListener("onChanged"); } }
		public EventListener onSubmit { get { return GetListener("onSubmit"); } }

		public InputTextField inputTextField
		{
			get { return _inputTextField; }
		}

		public string promptText
		{
			get { return _inputTextField.promptText; }
			set { _inputTextField.promptText = value; }
		}

		public string restrict
		{
			get { return _inputTextField.restrict; }
			set { _inputTextField.restrict = value; }
		}

		public int maxLength
		{
			get { return _inputTextField.maxLength; }
			set { _inputTextField.maxLength = value; }
		}

		public override void RequestFocus()
		{
			Stage.inst.focus = _inputTextField;
		}
	}

	/// <summary>The editing part of a GTextInput; the stage's focus while it is being typed in.</summary>
	public class InputTextField
	{
		public string promptText;
		public string restrict;
		public int maxLength;
		/// <summary>Whether Tab moves the focus on to the next input.</summary>
		public bool ValidateJumpTab = true;
		internal GTextInput owner;

		internal InputTextField(GTextInput owner)
		{
			this.owner = owner;
		}
	}
}
