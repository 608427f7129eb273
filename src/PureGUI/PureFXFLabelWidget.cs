/*
 * Wraps an FXF_Text label kept on a named child object: Init reuses that child or creates it,
 * centres it, sizes it to the widget and applies either the FontStyle or a default black shadow
 * and outline. Text sets plain text, while TextWithColor parses inline '#' tags into colour ranges
 * from the format table and expands '#@seconds#' tokens into time strings through FormatTime. When
 * the static CJK flag is on, a narrow space is inserted between adjacent CJK elements, and colour
 * range indices are remapped to match. _originalText holds the raw input, is shared by both
 * setters and lets unchanged coloured text skip re-parsing.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Linq;
using UnityEngine;
using System;
using System.Globalization;

namespace PureGUI
{
	/// <summary>
	/// This widget uses FXFText from FontXF Plugin for UI text view.
	/// </summary>
	[AddComponentMenu("PureGUI/FXFLabel")]
	public class PureFXFLabelWidget : PureWidget
	{
		#region Variables
		/// <summary>
		/// Returns the sender's name.<br/>
		/// </summary>
		/// <remarks>
		/// <b>WidgetName</b> is the PureGUI sender's name on PureGUI messages.<br/>
		/// </remarks>
		/// <value>
		/// <b>WidgetName</b> is a <b>string</b> type value.<br/>
		/// </value>
		public static string WidgetName = "PureFXFLabelWidget";

		/// <summary>
		/// SetFontStyle multiplies this by the style's ExtraSize and truncates the result, so an
		/// ExtraSize of 1.5 gives a font size of 27.
		/// </summary>
		public const int BASE_FONT_SIZE = 18;
		private const string CHILD_LABEL_OBJ_NAME = "_fxf_Label";
		private const char SPECIAL_TAG_CHAR = '#';
		public const char AT_CHAR = '@';

        /// <summary>
        /// Half-open range [start, end) of code points that the space expansion treats as CJK.
        /// </summary>
        private const uint CJK_START_CODE = 0x2E80;
        private const uint CJK_END_CODE   = 0xFB00;

        private const char FOUR_PER_EM_SPACE = '\u2005';
        private const char SIX_PER_EM_SPACE = '\u2006';

		[SerializeField]
		private FXF_Text m_FXFTextLabel;
		private bool m_usedTextWithColor = false;

		[SerializeField]
		protected exSpriteFontStyle m_fontStyle = null;
		[SerializeField]
		protected exFontFormatTable m_fontFormatTable = null;
		public string Filter = string.Empty;
		public string TimeInPastString = string.Empty;
		public string TimeInFutureString = string.Empty;
		/// <summary>
		/// Raw text as given to a setter, before tag parsing or space expansion;
		/// SetTextWithStyleRegions compares against it to skip work.
		/// </summary>
		private string _originalText = null;
		/// <summary>
		/// Set once this label has registered with SpriteTimerManager; OnDisable unregisters and
		/// clears it.
		/// </summary>
		private bool _timerRegistered;
		private exSpriteFontStyle m_defaultFontStyle = null;

		/// <summary>
		/// Static, so turning it on changes space expansion for every label at once.
		/// </summary>
		public static bool NeedSpaceExpandCjkText = false;
		#endregion

		public FXF_Text GetFXFText()
		{
			return m_FXFTextLabel;
		}

		public exSpriteFontStyle FontStyle	
		{
			get
			{
				return m_fontStyle;
			}
			set
			{
				if (value != m_fontStyle)
				{
					m_fontStyle = value;
					// Only a changed value is reapplied, so assigning the same style again does
					// not reset label settings changed by other code.
					SetFontStyle(FontStyle);
				}
			}
		}

		//<! use for string-embeded color tags.
		public exFontFormatTable FontFormatTable
		{
			get
			{
				return m_fontFormatTable;
			}
			set
			{
				if (value != m_fontFormatTable)
				{
					m_fontFormatTable = value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the text which will be displayed.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get
			{
				if (m_FXFTextLabel != null)
				{
					// Returns the displayed string, which may contain inserted spaces or formatted
					// times, not the raw input kept in _originalText.
					return m_FXFTextLabel.Text;
				}
				Debug.LogWarning(" Try get text, but m_FXFTextLabel is.not created");
				return null;
			}
			set
			{
				if (m_FXFTextLabel != null)
				{
					if (m_usedTextWithColor)
					{
						// Colour ranges left from an earlier TextWithColor call are dropped so
						// that plain text is not tinted by stale indices.
						m_usedTextWithColor = false;
						m_FXFTextLabel.ClearColorRanges();
					}
                    if (value != _originalText)
                    {
                        _originalText = value;
                    }

					// The raw value is stored, but the label shows the space-expanded form when
					// the CJK flag is set.
					m_FXFTextLabel.Text = TryGetSpaceExpandedStringIfNeed(value);
				}
				else
				{
					Debug.LogWarning(" Try set text, but m_FXFTextLabel is.not created");
				}
			}
		}

		/// <summary>
		/// Gets the width of the text.
		/// </summary>
		/// <returns>The text width.</returns>
		/// <remarks>
		/// <para>Pay attention on this method performance.
		/// If you call it very offen, performance will be lows down because this method perfoms complex testing for lines wrap.</para>
		/// </remarks>
		public float GetTextWidth()
		{
			if (m_FXFTextLabel == null)
			{
				return 0.0f;
			}
			// Passes false to the FXF_Text dimension query; the width is the x component of the
			// returned size.
			return m_FXFTextLabel.GetTextDimension(false).x;
		}

		/// <summary>
		/// Gets the height of the text.
		/// </summary>
		/// <returns>The text height.</returns>
		/// <remarks>
		/// <para>Pay attention on this method performance.
		/// If you call it very offen, performance will be lows down because this method perfoms complex testing for lines wrap.</para>
		/// </remarks>
		public float GetTextHeight()
		{
			if (m_FXFTextLabel == null)
			{
				return 0.0f;
			}
			return m_FXFTextLabel.GetTextDimension(false).y;
		}

		/// <summary>
		/// Sets the text horizontal alignment.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetTextHorizontalAlignment(HORIZONTAL_ALIGMENT_ENUM value)
		{
			if (m_FXFTextLabel == null)
			{
				return;
			}
			m_FXFTextLabel.HorizontalAligment = value;
		}

		/// <summary>
		/// Sets the text vertical alignment.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetTextVerticalAlignment(VERTICAL_ALIGMENT_ENUM value)
		{
			if (m_FXFTextLabel == null)
			{
				return;
			}
			m_FXFTextLabel.VerticalAligment = value;
		}

		public void SetTextAlignment(TextAnchor value)
		{
			if (m_FXFTextLabel == null)
			{
				return;
			}
			// Maps each Unity anchor to a vertical and horizontal FXF alignment pair; the default
			// branch centres on both axes.
			switch (value)
			{
				case TextAnchor.LowerCenter:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
					break;
				case TextAnchor.LowerLeft:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
					break;
				case TextAnchor.LowerRight:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
					break;
				case TextAnchor.MiddleCenter:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
					break;
				case TextAnchor.MiddleLeft:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
					break;
				case TextAnchor.MiddleRight:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
					break;
				case TextAnchor.UpperCenter:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
					break;
				case TextAnchor.UpperLeft:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
					break;
				case TextAnchor.UpperRight:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
					break;
				default:
					m_FXFTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
					m_FXFTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
					break;
			}
		}

		public void SetClipType(TEXT_CLIP_BY_LIMIT_ENUM value)
		{
			if (m_FXFTextLabel == null)
			{
				return;
			}
			m_FXFTextLabel.ClipLimit = value;
		}

		public TEXT_CLIP_BY_LIMIT_ENUM GetClipType()
		{
			if (m_FXFTextLabel == null)
			{
				// With no label created yet, this reports NO_CLIP instead of failing.
				return TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;
			}
			return m_FXFTextLabel.ClipLimit;
		}

		public string TextWithColor
		{
			set
			{
				if (m_FXFTextLabel != null)
				{
					// Flags that colour ranges may now be on the label, so the next plain Text
					// assignment knows to clear them.
					m_usedTextWithColor = true;
					SetTextWithStyleRegions(value);
				}
				else
				{
					Debug.LogWarning(" Try set text, but m_FXFTextLabel is.not created");
				}
			}
		}

		protected override void Awake()
		{
			// A freshly added widget without a serialized label gets a 200 by 50 size, which Init
			// copies into the new label's text field size.
			if (m_FXFTextLabel == null)
			{
				Transform.Height = 50f;
				Transform.Width = 200f;
			}
			Init();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Reset()
		{
			base.Reset();
			Transform.SizeMode = TransformSizeMode.Manual;
			Init();
		}

		public void InitManualy()
		{
			Init();
		}

		protected virtual void Init()
		{
			// Reuses an existing child with the reserved name, so calling Init again (Reset,
			// InitManualy, Awake) does not add duplicate labels.
			Transform tempLabel = transform.FindChild(CHILD_LABEL_OBJ_NAME);
			if (tempLabel != null)
			{
				m_FXFTextLabel = tempLabel.GetComponent<FXF_Text>();
			}
			if (m_FXFTextLabel == null)
			{
				m_FXFTextLabel = (new GameObject(CHILD_LABEL_OBJ_NAME)).AddComponent<FXF_Text>();
				m_FXFTextLabel.transform.parent = transform;
				// Note: position of the child label is always the center of parent one
				m_FXFTextLabel.transform.localPosition = Vector3.zero;
				UpdateFXFTextLabelDimension();
				// A new object starts on the default layer and is moved to the GUI layer here.
				if (m_FXFTextLabel.gameObject.layer == LayerMask.NameToLayer(DEFAULT_LAYER_NAME))
				{
					m_FXFTextLabel.gameObject.layer = LayerMask.NameToLayer(PURE_GUI_LAYER_NAME);
				}
				if (m_FXFTextLabel.transform.parent != transform)
				{
					DestroyImmediate(m_FXFTextLabel.gameObject);
				}
			}
			if (FontStyle != null)
			{
				SetFontStyle(FontStyle);
			}
			else
			{
				// Used when no FontStyle is assigned: black shadow offset by (1, -2) and a black
				// outline one unit wide.
				m_FXFTextLabel.EnableShadow = true;
				m_FXFTextLabel.ShadowColor = Color.black;
				m_FXFTextLabel.ShadowDistance = new Vector3(1f, -2f, 0f);
				m_FXFTextLabel.EnableOutline = true;
				m_FXFTextLabel.OutLineWidth = 1f;
				m_FXFTextLabel.OutlineColor = Color.black;
			}
			// The child is re-centred on every Init, including when an existing child was reused.
			m_FXFTextLabel.transform.localPosition = Vector3.zero;
		}

		public override void OnSelfDimensionChange()
		{
			UpdateFXFTextLabelDimension();
		}

		public void UpdateFXFTextLabelDimension()
		{
			if (m_FXFTextLabel != null)
			{
				// The label's text area always equals the widget's width and height;
				// OnSelfDimensionChange calls this to keep them in step.
				Vector2 rect = new Vector2(Transform.Width,  Transform.Height);
				m_FXFTextLabel.TextFieldSize = rect;
			}
		}

		private void SetFontStyle(exSpriteFontStyle in_style)
		{
			if (m_FXFTextLabel != null && in_style != null)
			{
				m_FXFTextLabel.SetTopAndBottomColor(in_style.TopColor, in_style.BotColor);
				m_FXFTextLabel.EnableOutline = in_style.OutlineEnable;
				m_FXFTextLabel.OutLineWidth = in_style.OutlineWidth;
				m_FXFTextLabel.OutlineColor = in_style.OutlineColor;
				m_FXFTextLabel.EnableShadow = in_style.ShadowEnable;
				m_FXFTextLabel.ShadowDistance = in_style.ShadowOffset;
				m_FXFTextLabel.ShadowColor = in_style.ShadowColor;
				m_FXFTextLabel.FontSize = (int)(BASE_FONT_SIZE * in_style.ExtraSize);
			}
		}

		private void SetTextWithStyleRegions(string in_text)
		{
			// Empty or null input clears the label at once, with no tag parsing.
			if (string.IsNullOrEmpty(in_text))
			{
				m_FXFTextLabel.Text = string.Empty;
				_originalText = in_text;
				return;
			}
			// Without a format table no tags can be resolved, so the text is shown with its '#'
			// characters as written.
			if (m_fontFormatTable == null)
			{
				m_FXFTextLabel.Text = TryGetSpaceExpandedStringIfNeed(in_text);
				_originalText = in_text;
				return;
			}
			// Identical raw text returns early and keeps the ranges already set;
			// RefreshTextWithColor blanks _originalText to force a re-parse.
			if (_originalText == in_text)
			{
				return;
			}

			_originalText = in_text;
			// Parsing walks a one-character lookahead. '#' plus a style key opens a range at the
			// current output index with length -1; '##' closes the most recent open range; '#@'
			// starts a time token. For example, with 'R' mapped to a style, "a#Rbc##d" shows
			// "abcd" with one range starting at 1 with length 2.
			List<char> inputTextCharList = in_text.ToCharArray().ToList();
			List<char> formatedTextCharList = new List<char>(in_text.Length);
			Stack<fxf_ColorRangeType> readyColorRanges = new Stack<fxf_ColorRangeType>();
			Stack<fxf_ColorRangeType> tempColorRanges = new Stack<fxf_ColorRangeType>();
			// Count of characters written to the output so far; it is the index that colour ranges
			// use.
			int addedCharIndex = 0;
			List<char>.Enumerator inputCharEnum = inputTextCharList.GetEnumerator();
			char charNow, nextChar;
			if (inputCharEnum.MoveNext())
			{
				charNow = nextChar = inputCharEnum.Current;
			}
			else
			{
				m_FXFTextLabel.Text = null;
				return;
			}
			bool loopFinished = false;
			while (!loopFinished)
			{
				charNow = nextChar;
				if (inputCharEnum.MoveNext())
				{
					nextChar = inputCharEnum.Current;
				}
				else
				{
					loopFinished = true;
				}
				bool charProcessed = false;
				// The last character has no lookahead, so a trailing '#' is kept as literal text.
				if (IsSpecialTagChar(charNow) && !loopFinished)
				{
					if (IsSpecialTagChar(nextChar))
					{
						// A '##' with no open range is not consumed, so the first '#' is written
						// as literal text.
						if (tempColorRanges.Count != 0)
						{
							fxf_ColorRangeType tempRange = tempColorRanges.Pop();
							tempRange.lenght = addedCharIndex - tempRange.startCharIndex;
							readyColorRanges.Push(tempRange);
							charProcessed = true;
						}
					}
					else if (nextChar == AT_CHAR)
					{
						// The enumerator is a struct, so FormatTime works on a copy and returns it
						// advanced past the token; the returned copy replaces the local one so
						// both positions agree.
						inputCharEnum = FormatTime(inputCharEnum, formatedTextCharList, ref addedCharIndex);
						charProcessed = true;
					}
					else
					{
						exSpriteFontStyle extraStyle = m_fontFormatTable.GetStyle(nextChar);
						if (extraStyle != null)
						{
							fxf_ColorRangeType colorRange = new fxf_ColorRangeType(addedCharIndex, -1, extraStyle.TopColor, extraStyle.BotColor);
							// Ranges that are opened but never closed stay on this stack and are
							// never applied to the label.
							tempColorRanges.Push(colorRange);
							charProcessed = true;
						}
					}
				}
				if (!charProcessed)
				{
					++addedCharIndex;
					formatedTextCharList.Add(charNow);
				}
				else
				{
					// A consumed tag pair also uses up the lookahead character, so one more step
					// is taken to refill it.
					if (inputCharEnum.MoveNext())
					{
						nextChar = inputCharEnum.Current;
					}
					else
					{
						loopFinished = true;
					}
				}
			}

			m_FXFTextLabel.ClearColorRanges();
			string formatedText = new string(formatedTextCharList.ToArray());
			while (readyColorRanges.Count > 0)
			{
				fxf_ColorRangeType range = readyColorRanges.Pop();
				if (NeedSpaceExpandCjkText)
				{
					// Maps range ends from unexpanded to expanded indices. The end is taken as the
					// last covered character plus one so that spaces inserted inside the range are
					// also tinted.
					int endIndex = range.lenght > 0
						? GetSpaceExpandedIndex(formatedText, range.startCharIndex + range.lenght - 1) + 1
						: -1;
					range.startCharIndex = GetSpaceExpandedIndex(formatedText, range.startCharIndex);
					if (endIndex >= 0)
					{
						range.lenght = endIndex - range.startCharIndex;
					}
				}
				m_FXFTextLabel.SetColorRange(range);
			}
			m_FXFTextLabel.Text = TryGetSpaceExpandedStringIfNeed(formatedText);
		}

		/// <summary>
		/// This method add string "12:03" to label if next symbol is '@'.
		/// Example: test#@1294159233#
		/// Another example: test#@-234234#
		/// Result: test12:03 or test:54:21 accordingly
		/// 
		/// <returns>List enumerator object after last symbol in token(exclusive).</returns>
		/// <param name="currentCharIt">Current char iterator.</param>
		/// <param name="formatedTextCharList">Formated text char list.</param>
		/// <param name="addedCharIndex">Added char index.</param>
		/// </summary>
		private List<char>.Enumerator FormatTime(List<char>.Enumerator currentCharIt, List<char> formatedTextCharList, ref int addedCharIndex)
		{
			// If SyncQueue is not instantiated, nothing is consumed here, so after the caller
			// steps once more the digits and closing '#' are shown as plain text.
			if (!SyncQueue.isInstantinated)
			{
				return currentCharIt;
			}
			// Moves from the '@' to the first digit. Digits are collected until the next '#', and
			// the enumerator is left just past it.
			if (!currentCharIt.MoveNext())
			{
				return currentCharIt;
			}
			char charNow = ' ';
			StringBuilder strBuild = new StringBuilder(10);
			while ((charNow = currentCharIt.Current) != SPECIAL_TAG_CHAR)
			{
				if (!currentCharIt.MoveNext())
				{
					return currentCharIt;
				}
				strBuild.Append(charNow);
			}
			currentCharIt.MoveNext();
			string param = strBuild.ToString();
			int startPointSec = 0;
			// A token that does not parse as an int is dropped from the output, with no time
			// shown.
			if (!int.TryParse(param, out startPointSec))
			{
				return currentCharIt;
			}
			// A zero or positive delta uses the past pattern, and a negative one uses the future
			// pattern with the absolute value; for example, server time 1000 and a token of 400
			// gives 600 seconds in the past.
			int deltaT = SyncQueue.get.serverTimeSec - startPointSec;
			SetupTimeStrings();
			string pattern;
			if (deltaT >= 0)
			{
				pattern = TimeInPastString;
			}
			else
			{
				pattern = TimeInFutureString;
			}
			param = string.Format(pattern, FormUtility.FormatSecondsTwoMaxNoZeros(Math.Abs(deltaT), false, true));
			// The formatted time counts toward the output index, so colour ranges after the token
			// still line up.
			addedCharIndex += param.Length;
			formatedTextCharList.AddRange(param.ToCharArray());
			if (!_timerRegistered)
			{
				// Registration happens only once per enable, whatever the number of time tokens.
				SpriteTimerManager.get.RegisterSprite(this);
				_timerRegistered = true;
			}
			return currentCharIt;
		}

		public void SetupTimeStrings()
		{
			// A "{0}" value set by SetEmptyTimerStrings is kept, so the duration is shown bare;
			// any other value is replaced with the global format on every call.
			if (TimeInPastString != "{0}")
			{
				TimeInPastString = GlobalConstants.DialogStrings.TimeInPastFormat;
			}
			if (TimeInFutureString != "{0}")
			{
				TimeInFutureString = GlobalConstants.DialogStrings.TimeInFutureFormat;
			}
		}

		protected override void OnDisable()
		{
			SpriteTimerManager.get.UnregisterSprite(this);
			_timerRegistered = false;
			base.OnDisable();
		}

		private static bool IsSpecialTagChar(char in_char)
		{
			return in_char == SPECIAL_TAG_CHAR;
		}

		private exSpriteFontStyle GetDefaultFontStyle()
		{
			if (m_defaultFontStyle == null)
			{
				// Created lazily on first call and cached for later calls.
				m_defaultFontStyle = new exSpriteFontStyle();
			}
			return m_defaultFontStyle;
		}

		public void RefreshTextWithColor()
		{
			string textWithColor = _originalText;
			// force
			_originalText = string.Empty;
			TextWithColor = textWithColor;
		}

		internal void SetEmptyTimerStrings()
		{
			TimeInPastString = "{0}";
			TimeInFutureString = "{0}";
		}

        private string TryGetSpaceExpandedStringIfNeed(string in_string)
        {
            if (NeedSpaceExpandCjkText && !string.IsNullOrEmpty(in_string))
            {
                return GetSpaceExpandedString(in_string);
            }
            return in_string;
        }

        /// <summary>
        /// Counts adjacent CJK pairs among elements up to in_index and adds that count. For
        /// example, in "漢字" index 1 maps to 2, because a space goes between the two.
        /// </summary>
        private static int GetSpaceExpandedIndex(string in_string, int in_index)
        {
            int added = 0;
            bool prevCjkChar = false;
            var enumerator = StringInfo.GetTextElementEnumerator(in_string);
            // Counts by text element, so a surrogate pair adds one space position at most.
            while (enumerator.MoveNext() && enumerator.ElementIndex <= in_index)
            {
                int code = char.ConvertToUtf32(enumerator.GetTextElement(), 0);
                bool isCjk = CJK_START_CODE <= code && code < CJK_END_CODE;
                if (isCjk && prevCjkChar)
                {
                    ++added;
                }
                prevCjkChar = isCjk;
            }
            return in_index + added;
        }

        private string GetSpaceExpandedString(string in_string)
        {
            // Sized for the worst case, where a space follows almost every character.
            StringBuilder builder = new StringBuilder(in_string.Length * 2);

            var prevCjkChar = false;

            var enumerator = StringInfo.GetTextElementEnumerator(in_string);
            while (enumerator.MoveNext())
            {
                var element = enumerator.GetTextElement();

                // 下位場合は実質サロゲートペア無視。
                int code = char.ConvertToUtf32(element, 0);
                if (CJK_START_CODE <= code && code < CJK_END_CODE)
                {
                    // CJK文字列はサロゲートペアで表現される擬似PUA characterが多く幅がバラバラになる。
                    // 前文字を見て必要ならspaceを挿入してあげることで最低限の幅揃えを行う。
                    if (prevCjkChar)
                    {
                        builder.Append(SIX_PER_EM_SPACE);
                    }
                    prevCjkChar = true;
                }
                else
                {
                    prevCjkChar = false;
                }

                builder.Append(element);
            }

            return builder.ToString();
        }
    }
}
