// Stand-in for Unity's UnityEngine.UI.InputField: an editable single-line text. Selecting it (a tap) focuses it
// and selects all its text; typed characters go through onValidateInput (or characterValidation) and
// characterLimit, replace the selection, and fire onValueChanged; setting `text` validates the whole string
// and fires onValueChanged too; leaving the field (end of typing, or deselecting it) fires onEndEdit. The
// field's textComponent shows the text and its placeholder shows only while the text is empty.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		public enum CharacterValidation
		{
			None,
			Integer,
			Decimal,
			Alphanumeric,
			Name,
			EmailAddress
		}

		public enum LineType
		{
			SingleLine,
			MultiLineSubmit,
			MultiLineNewline
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		private const string kEmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";

		[SerializeField]
		protected Text m_TextComponent;
		[SerializeField]
		protected Graphic m_Placeholder;
		[SerializeField]
		private CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField]
		private int m_CharacterLimit = 0;
		[SerializeField]
		private LineType m_LineType = LineType.SingleLine;
		[SerializeField]
		private bool m_HideMobileInput = false;
		[SerializeField]
		private bool m_ReadOnly = false;
		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField]
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField]
		protected string m_Text = string.Empty;

		[NonSerialized]
		private OnValidateInput m_OnValidateInput;
		[NonSerialized]
		private bool m_AllowInput;
		[NonSerialized]
		protected int m_CaretPosition;
		[NonSerialized]
		protected int m_CaretSelectPosition;
		/// <summary>
		/// Set on activation but read nowhere in this stub. Unity puts this text back when editing
		/// is cancelled.
		/// </summary>
		[NonSerialized]
		private string m_OriginalText = "";

		public Text textComponent
		{
			get { return m_TextComponent; }
			set
			{
				m_TextComponent = value;
				UpdateLabel();
			}
		}

		public CharacterValidation characterValidation
		{
			get { return m_CharacterValidation; }
			set { m_CharacterValidation = value; }
		}

		/// <summary>Maximum number of characters; 0 means no limit.</summary>
		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set { m_CharacterLimit = Math.Max(0, value); }
		}

		public bool multiLine
		{
			get { return m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit; }
		}

		/// <summary>
		/// This stub returns the stored flag on every platform. Unity returns it only on its
		/// touch-keyboard mobile platforms and gives true elsewhere.
		/// </summary>
		public bool shouldHideMobileInput
		{
			get { return m_HideMobileInput; }
			set { m_HideMobileInput = value; }
		}

		public bool readOnly
		{
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}

		public SubmitEvent onEndEdit
		{
			get
			{
				if (m_OnEndEdit == null)
				{
					m_OnEndEdit = new SubmitEvent();
				}
				return m_OnEndEdit;
			}
			set { m_OnEndEdit = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get
			{
				if (m_OnValueChanged == null)
				{
					m_OnValueChanged = new OnChangeEvent();
				}
				return m_OnValueChanged;
			}
			set { m_OnValueChanged = value; }
		}

		/// <summary>The old name of onValueChanged: the same event.</summary>
		public OnChangeEvent onValueChange
		{
			get { return onValueChanged; }
			set { onValueChanged = value; }
		}

		public OnValidateInput onValidateInput
		{
			get { return m_OnValidateInput; }
			set { m_OnValidateInput = value; }
		}

		public bool isFocused
		{
			get { return m_AllowInput; }
		}

		public string text
		{
			get { return m_Text ?? string.Empty; }
			set
			{
				if (this.text == value)
				{
					return;
				}
				if (value == null)
				{
					value = "";
				}
				value = value.Replace("\0", string.Empty);
				if (m_LineType == LineType.SingleLine)
				{
					value = value.Replace("\n", "").Replace("\t", "");
				}

				if (onValidateInput != null || characterValidation != CharacterValidation.None)
				{
					m_Text = "";
					OnValidateInput validatorMethod = onValidateInput ?? Validate;
					m_CaretPosition = m_CaretSelectPosition = value.Length;
					int charactersToCheck = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
					for (int i = 0; i < charactersToCheck; ++i)
					{
						char c = validatorMethod(m_Text, m_Text.Length, value[i]);
						if (c != 0)
						{
							m_Text += c;
						}
					}
				}
				else
				{
					m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
				}

				m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
				SendOnValueChangedAndUpdateLabel();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Text == null)
			{
				m_Text = string.Empty;
			}
			UpdateLabel();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		private void SendOnValueChanged()
		{
			onValueChanged.Invoke(text);
		}

		private void SendOnValueChangedAndUpdateLabel()
		{
			SendOnValueChanged();
			UpdateLabel();
		}

		protected void SendOnSubmit()
		{
			onEndEdit.Invoke(m_Text);
		}

		/// <summary>Shows the text in the text component; the placeholder shows only while the text is empty.</summary>
		protected void UpdateLabel()
		{
			if (m_Placeholder != null)
			{
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			}
			if (m_TextComponent != null)
			{
				m_TextComponent.text = text;
			}
		}

		/// <summary>Focuses the field: input is allowed and the whole text is selected (so typing replaces it).</summary>
		public void ActivateInputField()
		{
			// This stub focuses the field at once and needs no text component. Unity returns when
			// the text component or its font is missing and leaves the actual focusing to its next
			// LateUpdate.
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			if (isFocused)
			{
				return;
			}
			m_AllowInput = true;
			m_OriginalText = text;
			m_CaretPosition = text.Length;
			m_CaretSelectPosition = 0;
			UpdateLabel();
		}

		/// <summary>Ends editing: input stops and onEndEdit fires with the text.</summary>
		public void DeactivateInputField()
		{
			if (!m_AllowInput)
			{
				return;
			}
			m_AllowInput = false;
			if (m_Placeholder != null)
			{
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			}
			// Unity also needs a text component here before it resets the caret and sends
			// onEndEdit. This stub submits whenever the field is interactable.
			if (IsInteractable())
			{
				m_CaretPosition = m_CaretSelectPosition = 0;
				SendOnSubmit();
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			ActivateInputField();
		}


		/// <summary>Deletes the selected characters (no event: the insert or the caller sends it).</summary>
		private void Delete()
		{
			if (m_ReadOnly)
			{
				return;
			}
			if (m_CaretPosition == m_CaretSelectPosition)
			{
				return;
			}
			int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
			int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
			start = Math.Min(start, text.Length);
			end = Math.Min(end, text.Length);
			m_Text = text.Substring(0, start) + text.Substring(end);
			m_CaretPosition = m_CaretSelectPosition = start;
		}

		private void Insert(char c)
		{
			if (m_ReadOnly)
			{
				return;
			}
			Delete();
			if (characterLimit > 0 && text.Length >= characterLimit)
			{
				return;
			}
			int at = Math.Min(m_CaretPosition, text.Length);
			m_Text = text.Insert(at, c.ToString());
			m_CaretPosition = m_CaretSelectPosition = at + 1;
			SendOnValueChanged();
		}

		protected virtual void Append(char input)
		{
			if (m_ReadOnly || !isFocused)
			{
				return;
			}
			int insertionPoint = Math.Min(m_CaretPosition, m_CaretSelectPosition);
			OnValidateInput validateInput = onValidateInput;
			if (validateInput != null)
			{
				input = validateInput(text, insertionPoint, input);
			}
			else if (characterValidation != CharacterValidation.None)
			{
				input = Validate(text, insertionPoint, input);
			}
			if (input == 0)
			{
				return;
			}
			Insert(input);
		}

		/// <summary>Types characters at the caret, as keystrokes do; a line end finishes a single-line field.</summary>
		internal void TypeKeys(string input)
		{
			if (!isFocused)
			{
				return;
			}
			if (input.Length == 0)
			{
				// Typing nothing over a selection is the delete key.
				string before = text;
				Delete();
				if (text != before)
				{
					SendOnValueChanged();
				}
			}
			foreach (char c in input)
			{
				if (!multiLine && (c == '\r' || c == '\n'))
				{
					break;
				}
				if (c == 127)
				{
					continue;
				}
				if (c >= ' ' || c == '\t' || c == '\r' || c == '\n')
				{
					Append(c);
				}
			}
			UpdateLabel();
		}

		protected char Validate(string text, int pos, char ch)
		{
			if (characterValidation == CharacterValidation.None || !enabled)
			{
				return ch;
			}

			if (characterValidation == CharacterValidation.Integer || characterValidation == CharacterValidation.Decimal)
			{
				bool cursorBeforeDash = (pos == 0 && text.Length > 0 && text[0] == '-');
				bool dashInSelection = text.Length > 0 && text[0] == '-' && ((m_CaretPosition == 0 && m_CaretSelectPosition > 0) || (m_CaretSelectPosition == 0 && m_CaretPosition > 0));
				bool selectionAtStart = m_CaretPosition == 0 || m_CaretSelectPosition == 0;
				if (!cursorBeforeDash || dashInSelection)
				{
					if (ch >= '0' && ch <= '9')
					{
						return ch;
					}
					if (ch == '-' && (pos == 0 || selectionAtStart))
					{
						return ch;
					}
					if (ch == '.' && characterValidation == CharacterValidation.Decimal && !text.Contains("."))
					{
						return ch;
					}
				}
			}
			else if (characterValidation == CharacterValidation.Alphanumeric)
			{
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
				{
					return ch;
				}
			}
			else if (characterValidation == CharacterValidation.Name)
			{
				char lastChar = (text.Length > 0 && pos > 0) ? text[Math.Min(pos, text.Length) - 1] : ' ';
				if (char.IsLetter(ch))
				{
					if (char.IsLower(ch) && lastChar == ' ')
					{
						return char.ToUpper(ch);
					}
					if (char.IsUpper(ch) && lastChar != ' ' && lastChar != '\'')
					{
						return char.ToLower(ch);
					}
					return ch;
				}
				if (ch == '\'')
				{
					if (lastChar != ' ' && lastChar != '\'' && !text.Contains("'"))
					{
						return ch;
					}
				}
				else if (ch == ' ')
				{
					if (lastChar != ' ' && lastChar != '\'')
					{
						return ch;
					}
				}
			}
			else if (characterValidation == CharacterValidation.EmailAddress)
			{
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
				{
					return ch;
				}
				if (ch == '@' && text.IndexOf('@') == -1)
				{
					return ch;
				}
				if (kEmailSpecialCharacters.IndexOf(ch) != -1)
				{
					return ch;
				}
				if (ch == '.')
				{
					char lastChar = (text.Length > 0 && pos > 0) ? text[Math.Min(pos, text.Length) - 1] : ' ';
					char nextChar = (pos < text.Length) ? text[pos] : '\n';
					if (lastChar != '.' && nextChar != '.')
					{
						return ch;
					}
				}
			}
			return (char)0;
		}
	}
}
